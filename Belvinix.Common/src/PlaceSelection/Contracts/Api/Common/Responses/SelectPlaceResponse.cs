using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="SelectPlaceResponse" />
	/// </summary>
	[DataContract]
	public class SelectPlaceResponse : ServiceResponse
	{
	}
}
