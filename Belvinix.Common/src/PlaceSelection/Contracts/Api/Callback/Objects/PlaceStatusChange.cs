using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Callback.Objects
{
	/// <summary>
	/// Defines the <see cref="PlaceStatusChange" />
	/// </summary>
	[DataContract]
	public class PlaceStatusChange
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceStatusChange"/> class.
		/// </summary>
		/// <param name="placeId">The placeId<see cref="int"/></param>
		/// <param name="status">The status<see cref="PlaceStatus"/></param>
		/// <param name="activitySheduleId">The activitySheduleId<see cref="int"/></param>
		public PlaceStatusChange(int placeId, PlaceStatus status, int activitySheduleId)
		{
			this.PlaceId = placeId;
			this.Status = status;
			// The member keeps the spelling ActivitySheduleId, which differs from
			// ActivityScheduleId elsewhere.
			this.ActivitySheduleId = activitySheduleId;
		}

		/// <summary>
		/// Gets or sets the PlaceId
		/// </summary>
		[DataMember]
		public int PlaceId { get; set; }

		/// <summary>
		/// Gets or sets the Status
		/// </summary>
		[DataMember]
		public PlaceStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the ActivitySheduleId
		/// </summary>
		[DataMember]
		public int ActivitySheduleId { get; set; }
	}
}
