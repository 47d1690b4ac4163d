/*
 * Holds the goods lines for a customer display as a serializable list. It renders them as a
 * multi-line log text with each line's name, stock type and price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Belvinix.Common.CustomerDisplay
{
	[Serializable]
	public class EntryDTO {
		public EntryDTO() {
			Details = new List<EntryDetail>();
		}
		public List<EntryDetail> Details;
		
		public string ToLogString()
		{
			var len = Details.Count;
			// An empty list logs as the single word Empty, with no header and no closing dashes. A
			// Details field set to null throws here.
			if (len == 0) return "Empty";

			var sb = new StringBuilder();
			sb.Append("EntryDTO\n");
			for (int i = 0; i < len; i++) {
				var entry = Details[i];
				// String.Format uses the current culture, so the decimal separator in Price
				// depends on the machine.
				sb.Append(String.Format(
					"GoodName: {0}, StockName: {1}, Price: {2}\n", 
					entry.GoodName,
					entry.StockName,
					entry.Price
				));
			}
			sb.Append("------------");
			return sb.ToString();
		}
	}

	[Serializable]
	public class EntryDetail {
		public string GoodName { get; set; }
		public decimal Price { get; set; }

		public StockName StockName { get; set; }
	}
}
