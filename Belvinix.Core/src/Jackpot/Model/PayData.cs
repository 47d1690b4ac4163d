/*
 * Holds one payment export: its time, totals and the individual card payment entries.
 */
using System;
using System.Collections.Generic;

namespace Belvinix.Core.Jackpot.Model
{
    public class PayData
    {
        public DateTime ExportDateTime { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal TotalCount { get; set; }

        public List<PayEntry> PayEntries { get; set; }
    }
}
