using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects
{
	/// <summary>
	/// Defines the <see cref="OperationErrors" />
	/// </summary>
	[DataContract]
	public class OperationErrors
	{
		/// <summary>
		/// Gets or sets a value indicating whether Exists
		/// </summary>
		[DataMember]
		public bool Exists { get; set; }

		/// <summary>
		/// Gets or sets the Description
		/// </summary>
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the Code
		/// </summary>
		[DataMember]
		public int Code { get; set; }

		/// <summary>
		/// The ToString
		/// </summary>
		/// <returns>The <see cref="string"/></returns>
		public override string ToString()
		{
			// When Exists is false, Code and Description are ignored.
			if (Exists == false)
			{
				return "No errors";
			}

			return $"Error : Code : {Code} Description : {Description}";
		}
	}
}
