/*
 * Serializable count of current visitors in one category, with the category's id, name and NN
 * value.
 */
using System.Runtime.Serialization;

namespace Belvinix.Core.Data.Access.Statistics
{
	[DataContract]
	public class ZoneView
	{
		[DataMember]
		public int CurrentAmount { get; set; }

		[DataMember]
		public int CategoryId { get; set; }

		[DataMember]
		public string CategoryName { get; set; }

		[DataMember]
		public string NN { get; set; }
	}
}
