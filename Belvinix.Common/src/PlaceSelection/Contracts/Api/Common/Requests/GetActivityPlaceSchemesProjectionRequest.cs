using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="GetActivityPlaceSchemesProjectionRequest" />
	/// </summary>
	[DataContract]
	public class GetActivityPlaceSchemesProjectionRequest : ServiceRequest
	{
		/// <summary>
		/// Gets or sets the ActivityScheduleIds
		/// </summary>
		[DataMember]
		public List<int> ActivityScheduleIds { get; set; }
	}
}
