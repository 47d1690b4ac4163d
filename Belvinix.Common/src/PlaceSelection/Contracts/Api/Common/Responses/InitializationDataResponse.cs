using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="InitializationDataResponse" />
	/// </summary>
	[DataContract]
	public class InitializationDataResponse : ServiceResponse
	{
		/// <summary>
		/// Gets or sets the ColorDescs
		/// </summary>
		[DataMember]
		public List<ColorDesc> ColorDescs { get; set; }
	}
}
