using System.Runtime.Serialization;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses
{
	/// <summary>
	/// Defines the <see cref="ServiceResponse" />
	/// </summary>
	[DataContract]
	public class ServiceResponse
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResponse"/> class.
		/// </summary>
		public ServiceResponse()
		{
			// Starts non-null so callers can read Errors.Exists without checking for null. After
			// deserialization it can still be null if the reply leaves it out.
			Errors = new OperationErrors();
		}

		/// <summary>
		/// Gets or sets the Errors
		/// </summary>
		[DataMember]
		public OperationErrors Errors { get; set; }
	}
}
