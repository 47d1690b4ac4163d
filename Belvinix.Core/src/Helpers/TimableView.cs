/*
 * Holds one display row for a timed stock: its category, usage, remaining amount, payment and
 * optional booking window, with FriendlyUsed turning Used into readable duration text on each
 * read.
 */
using System;

namespace Belvinix.Core.Helpers
{
    public class TimableView
    {
        public int CategoryId { get; set; }
        public int AccountStockId { get; set; }
        public string Name { get; set; }
        public DateTime? From { get; set; }
        public decimal Used { get; set; }
        public decimal AmountLeft { get; set; }
        public decimal? ToPay { get; set; }
        public decimal AbonementPayed { get; set; }
		public bool IsBooking { get; set; }
		public DateTime BookedFrom { get; set; }
		public DateTime BookedTo { get; set; }

        public string FriendlyUsed
        {
            get { return Common.Misc.ReportsHelper.GetUserFriendlyDurationValue(Used); }
        }
    }
}
