using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects
{
	/// <summary>
	/// Defines the <see cref="PlaceReserveDesc" />
	/// </summary>
	[DataContract]
	public class PlaceReserveDesc
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceReserveDesc"/> class.
		/// </summary>
		public PlaceReserveDesc()
		{
			// Starts as an empty list, never null. The other constructor keeps the caller's list,
			// which may be null.
			PlaceSelectionDescs = new List<PlaceSelectionDesc>();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceReserveDesc"/> class.
		/// </summary>
		/// <param name="placeReserveId">The placeReserveId<see cref="int"/></param>
		/// <param name="placeSelectionDescs">The placeSelectionDescs<see cref="List{PlaceSelectionDesc}"/></param>
		public PlaceReserveDesc(int placeReserveId, List<PlaceSelectionDesc> placeSelectionDescs)
		{
			this.Id = placeReserveId;
			// The list is stored by reference, not copied.
			this.PlaceSelectionDescs = placeSelectionDescs;
		}

		/// <summary>
		/// Gets or sets the Id
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the PlaceSelectionDescs
		/// </summary>
		[DataMember]
		public List<PlaceSelectionDesc> PlaceSelectionDescs { get; set; }
	}
}
