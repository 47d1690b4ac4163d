using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="GetActivityPlaceSchemesResponse" />
	/// </summary>
	[DataContract]
	public class GetActivityPlaceSchemesResponse : ServiceResponse
	{
		/// <summary>
		/// Gets or sets the Schemes
		/// </summary>
		[DataMember]
		public List<Scheme> Schemes { get; set; }
	}
}
