using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects
{
	/// <summary>
	/// Defines the <see cref="ColorDesc" />
	/// </summary>
	[DataContract]
	public class ColorDesc
	{
		/// <summary>
		/// Gets or sets the PlaceTypeName
		/// </summary>
		[DataMember]
		public string PlaceTypeName { get; set; }

		/// <summary>
		/// Gets or sets the Status
		/// </summary>
		[DataMember]
		public PlaceStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the Color
		/// </summary>
		[DataMember]
		public string Color { get; set; }
	}
}
