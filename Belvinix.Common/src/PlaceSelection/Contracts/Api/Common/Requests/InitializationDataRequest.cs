using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="InitializationDataRequest" />
	/// </summary>
	[DataContract]
	public class InitializationDataRequest : ServiceRequest
	{

	}
}
