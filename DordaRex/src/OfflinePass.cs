/*
 * A sealed UnifiedPass adding only constructors; the string overload wraps the code in a new
 * McuCard, and both hand the pass time to the base.
 */
using System;
using DordaRex.Hardware;

namespace DordaRex
{
    public sealed class OfflinePass : UnifiedPass
    {
        public OfflinePass(IReader inReader, string inCardCode, DateTime inPassTime) : base(inReader, new McuCard(inCardCode), inPassTime) { }
        public OfflinePass(IReader inReader, McuCard inCardCode, DateTime inPassTime) : base(inReader, inCardCode, inPassTime) { PassTime = inPassTime; }
    }
}
