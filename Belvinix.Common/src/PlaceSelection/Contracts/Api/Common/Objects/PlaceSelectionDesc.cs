using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects
{
	/// <summary>
	/// Defines the <see cref="PlaceSelectionDesc" />
	/// </summary>
	[DataContract]
	public class PlaceSelectionDesc
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceSelectionDesc"/> class.
		/// </summary>
		/// <param name="placeId">The placeId<see cref="int"/></param>
		/// <param name="activityScheduleId">The activityScheduleId<see cref="int"/></param>
		/// <param name="quantity">The quantity<see cref="decimal"/></param>
		public PlaceSelectionDesc(int placeId, int activityScheduleId, decimal quantity)
		{
			// There is no parameterless constructor. DataContractSerializer does not need one.
			this.PlaceId = placeId;
			this.ActivityScheduleId = activityScheduleId;
			// Quantity is decimal, so a fractional amount is allowed.
			this.Quantity = quantity;
		}

		/// <summary>
		/// Gets or sets the PlaceId
		/// </summary>
		[DataMember]
		public int PlaceId { get; set; }

		/// <summary>
		/// Gets or sets the PlaceName
		/// </summary>
		[DataMember]
		public string PlaceName { get; set; }

		/// <summary>
		/// Gets or sets the ActivityScheduleId
		/// </summary>
		[DataMember]
		public int ActivityScheduleId { get; set; }

		/// <summary>
		/// Gets or sets the ActivityBookingInfoId
		/// </summary>
		[DataMember]
		public int ActivityBookingInfoId { get; set; }

		/// <summary>
		/// Gets or sets the Quantity
		/// </summary>
		[DataMember]
		public decimal Quantity { get; set; }

		/// <summary>
		/// The ToString
		/// </summary>
		/// <returns>The <see cref="string"/></returns>
		public override string ToString()
		{
			// Quantity is not shown here.
			return $" PlaceId : {PlaceId} PlaceName : {PlaceName} ActivityScheduleId : {ActivityScheduleId} ActivityBookingInfoId : {ActivityBookingInfoId}";
		}
	}
}
