using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="GetPlaceSchemeRequest" />
	/// </summary>
	[DataContract]
	public class GetPlaceSchemeRequest : ActivityScheduleRequest
	{
		/// <summary>
		/// Gets or sets the SchemeId
		/// </summary>
		[DataMember]
		public int SchemeId { get; set; }

		/// <summary>
		/// Gets or sets the NestingLevel
		/// </summary>
		[DataMember]
		public int NestingLevel { get; set; }
	}
}
