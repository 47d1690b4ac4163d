using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="ActivityScheduleRequest" />
	/// </summary>
	[DataContract]
	public class ActivityScheduleRequest : ServiceRequest
	{
		/// <summary>
		/// Gets or sets the ActivityScheduleId
		/// </summary>
		[DataMember]
		public int ActivityScheduleId { get; set; }
	}
}
