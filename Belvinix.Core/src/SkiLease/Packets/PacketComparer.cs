/*
 * Orders packets by the check rule of their packet type and passes the comparison to RuleComparer.
 * A null packet on either side throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.SkiLease.Packets
{
    public class PacketComparer : IComparer<Packet>
    {
        #region IComparer<Packet> Members

        public int Compare(Packet x, Packet y)
        {
            if (x == null) throw new ArgumentNullException("x");
            if (y == null) throw new ArgumentNullException("y");

            RuleComparer ruleComparer = new RuleComparer();

            // Both packets must have a PacketType, and its CheckRule decides the order.
            RuleBase xrule = x.PacketType.CheckRule;
            RuleBase yrule = y.PacketType.CheckRule;
            int result = ruleComparer.Compare(xrule,yrule);
            return result;
        }

        #endregion
    }
}
