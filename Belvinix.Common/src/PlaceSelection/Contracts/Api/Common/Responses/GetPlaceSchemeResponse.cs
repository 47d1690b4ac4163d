using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="GetPlaceSchemeResponse" />
	/// </summary>
	[DataContract]
	public class GetPlaceSchemeResponse : ServiceResponse
	{
		/// <summary>
		/// Gets or sets the Scheme
		/// </summary>
		[DataMember]
		public Scheme Scheme { get; set; }
	}
}
