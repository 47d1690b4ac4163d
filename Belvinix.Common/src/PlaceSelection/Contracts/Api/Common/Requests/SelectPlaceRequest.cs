using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="SelectPlaceRequest" />
	/// </summary>
	[DataContract]
	public class SelectPlaceRequest : ActivityScheduleRequest
	{
		/// <summary>
		/// Gets or sets the PlaceId
		/// </summary>
		[DataMember]
		public int PlaceId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Selected
		/// </summary>
		[DataMember]
		public bool Selected { get; set; }
	}
}
