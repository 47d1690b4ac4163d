/*
 * Per-registry export state: an entry counter and the last export time, starting at a fixed early
 * default.
 */
using System;

namespace Belvinix.Core.Jackpot
{
    public class PmRegistryData
    {
        public int Id;
        public int EntryCounter;
        public DateTime LastExportTime = new DateTime(2000, 1, 1);
    }
}
