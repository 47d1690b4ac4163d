using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="ReservePlacesRequest" />
	/// </summary>
	[DataContract]
	public class ReservePlacesRequest : ActivityScheduleRequest
	{
		/// <summary>
		/// Gets or sets the PlaceSelectionDescs
		/// </summary>
		[DataMember]
		public List<PlaceSelectionDesc> PlaceSelectionDescs { get; set; }

		/// <summary>
		/// Gets or sets the Email
		/// </summary>
		[DataMember]
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the Phone
		/// </summary>
		[DataMember]
		public string Phone { get; set; }

		/// <summary>
		/// Gets or sets the ActivityBookingInfoTimeout
		/// </summary>
		[DataMember]
		public int ActivityBookingInfoTimeout { get; set; }
	}
}
