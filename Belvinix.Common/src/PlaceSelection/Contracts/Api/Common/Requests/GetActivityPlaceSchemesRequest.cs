using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="GetActivityPlaceSchemesRequest" />
	/// </summary>
	[DataContract]
	public class GetActivityPlaceSchemesRequest : ActivityScheduleRequest
	{

	}
}
