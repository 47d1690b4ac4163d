/*
 * Holds one credit export: the time it was produced and the card entries it carries.
 */
using System;
using System.Collections.Generic;

namespace Belvinix.Core.Jackpot.Model
{
    public class CreditData
    {
        public DateTime ExportDateTime { get; set; }
        public List<CreditEntry> CreditEntries { get; set; }
    }
}
