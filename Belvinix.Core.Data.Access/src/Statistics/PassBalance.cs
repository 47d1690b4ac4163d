/*
 * Serializable entry and exit figures, each kept as a list of integer key/value pairs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Core.Data.Access.Statistics
{
	[DataContract]
	public class PassBalance
	{
		[DataMember]
		public List<KeyValuePair<int, int>> Enters { get; set; }

		[DataMember]
		public List<KeyValuePair<int, int>> Exits { get; set; }
	}
}
