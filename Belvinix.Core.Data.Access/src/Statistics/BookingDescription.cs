/*
 * Serializable booking summary for one category: its name and id, plus counts of booked, blocked
 * and all stock items. Category holds the loaded entity for use on the server and is not a data
 * member.
 */
using System.Runtime.Serialization;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Access.Statistics
{
	[DataContract]
	public class BookingDescription
	{
		internal Category Category { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int CategoryId { get; set; }

		[DataMember]
		public int Booked { get; set; }

		[DataMember]
		public int Blocked { get; set; }

		[DataMember]
		public int All { get; set; }
	}
}
