using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="ReservePlacesResponse" />
	/// </summary>
	[DataContract]
	public class ReservePlacesResponse : ServiceResponse
	{
		/// <summary>
		/// Gets or sets the PlaceReserve
		/// </summary>
		[DataMember]
		public PlaceReserveDesc PlaceReserve { get; set; }
	}
}
