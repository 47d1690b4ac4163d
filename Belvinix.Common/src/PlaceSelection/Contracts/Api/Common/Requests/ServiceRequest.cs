using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests
{
	/// <summary>
	/// Defines the <see cref="ServiceRequest" />
	/// </summary>
	[DataContract]
	public class ServiceRequest
	{
		/// <summary>
		/// Gets or sets the SiteId
		/// </summary>
		[DataMember]
		public string SiteId { get; set; }
	}
}
