using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="SchemeObjectDrawDescription" />
	/// </summary>
	[Serializable]
	[DataContract]
	public class SchemeObjectDrawDescription
	{
		/// <summary>
		/// Gets or sets the Caption
		/// </summary>
		[DataMember]
		public string Caption { get; set; }

		/// <summary>
		/// Gets or sets the Type
		/// </summary>
		[DataMember]
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets the Parameters
		/// </summary>
		[DataMember]
		public string Parameters { get; set; }

		/// <summary>
		/// Gets or sets the Elements
		/// </summary>
		[DataMember]
		public List<SchemeObjectDrawDescription> Elements {get;set;}

		/// <summary>
		/// Gets or sets the ViewBox
		/// </summary>
		[DataMember]
		public string ViewBox { get; set; }
	}
}
