/*
 * Sorts an order's pending inventory moves into packets. Giving out to the order's organisation
 * bundles items into that organisation's packets. Returns from the client match the client's
 * packets, first the ones whose contents came back in full, then the ones only partly covered.
 * Both directions pull the relevant entries out of the context's PendingChanges and
 * PendingPacketChanges, rebuild them as packet moves, and put the unmatched items back as plain
 * pending changes. Each entry point is a parameterless wrapper that passes the context's own lists
 * to the two-list overload.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.SkiRules;

#endregion usings

namespace Belvinix.Core.SkiLease.Packets
{
    /// <summary>
    /// Holds only the order context; each call reads and rewrites that context's pending lists, so
    /// results depend on what earlier calls left there.
    /// </summary>
    public class PacketCalculator
    {
        private readonly CurrentOrderContext _orderCxt;
        public PacketCalculator(CurrentOrderContext currentOrderContext)
        {
            _orderCxt = currentOrderContext;
        }

        /// <summary>
        /// Fails with InvalidOperationException when the calculator was built with a null context;
        /// the two-list overload makes no such check.
        /// </summary>
        public void CalculateGiveouts()
        {
            var orderCxt = _orderCxt;
            if (orderCxt == null)
            {
                throw new InvalidOperationException();
            }
            CalculateGiveouts(orderCxt.PendingChanges, orderCxt.PendingPacketChanges);
        }

        /// <summary>
        /// The two lists are only read. Removals and new moves go to the context's lists, so
        /// passing other lists still edits the context.
        /// </summary>
        public void CalculateGiveouts(
            List<InventoryBase> pendingChanges,
            List<PacketMove> pendingPacketChanges)
        {
            // Items count as given out when the owning entity is the order's organisation,
            // compared by Id.
            int orgId = _orderCxt.Organisation.Id;
            // Flattens every pending packet move owned by the organisation into its single items,
            // so earlier packet groupings are undone and recalculated.
            List<InventoryBase> invGivouts = pendingPacketChanges
                .SelectMany(packet => packet.InventoriesInPacket, (packet, inv) => new { packet, inv })
                .Where(a => a.packet.Packet.Owner.Id == orgId)
                .Select(a => a.inv)
                .ToList();

            if (invGivouts.Count > 0)
            {
                // The items are already copied out, so dropping the organisation's moves lets them
                // be rebuilt without duplicates.
                _orderCxt.PendingPacketChanges.RemoveAll(a => a.Packet.Owner.Id == orgId);
            }

            List<InventoryBase> invAfterPvz = pendingChanges
                .Where(cng => cng.Owner.Id == orgId)
                .ToList();

            if (invAfterPvz.Count > 0)
            {
                _orderCxt.PendingChanges.RemoveAll(a => a.Owner.Id == orgId);
            }

            // From here the items from old packet moves and the loose pending items form one pool,
            // in that order.
            invGivouts.AddRange(invAfterPvz);

            // Each item is wrapped in ProcessingData, whose IsUsed flag records which items a
            // packet rule has claimed.
            List<ProcessingData> invUsed = invGivouts
                .Select(a => new ProcessingData { Product = a })
                .ToList();

            // Only active packets whose type has a check rule with at least one child rule are
            // candidates.
            List<Packet> possiblePackets = _orderCxt.Organisation.FindAll<Packet>().Where(
                a => a.IsActive &&
                     a.PacketType.CheckRule != null &&
                     a.PacketType.CheckRule.Children.Any())
                .ToList();

            // The PacketComparer order decides which packet gets first claim on the pool, since
            // claimed items are not offered again.
            IComparer<Packet> packetComparer = new PacketComparer();
            possiblePackets.Sort(packetComparer);

            // Snapshot of IsUsed from the previous pass. Items that are used now but were unused
            // in the snapshot are the ones claimed by the latest rule check.
            bool[] invUsedFlags = new bool[invUsed.Count];

            foreach (var packet in possiblePackets)
            {
                int lastUsedCount;
                // Repeats one packet's rule while each pass claims new items, so the same packet
                // can be given out several times. Example: a pool with two ski-and-boot pairs can
                // yield two moves for one packet before the loop moves on.
                do
                {
                    lastUsedCount = 0;
                    RuleBase checkRule = packet.PacketType.CheckRule;
                    // The rule runs over the whole pool every time. Only the flag difference below
                    // tells which items this call added.
                    bool isSaticfed = checkRule.IsSaticfed(invUsed);
                    if (isSaticfed)
                    {
                        List<InventoryBase> invGiveout = invUsed.Zip(invUsedFlags, (first, sec) => new {first, sec})
                                                          .Where(a => a.first.IsUsed && !a.sec)
                                                          .Select(a => (InventoryBase)a.first.Product)
                                                          .ToList();

                        // A satisfied rule that claims no new items ends the loop for this packet,
                        // which stops it from repeating forever.
                        if (invGiveout.Count > 0)
                        {
                            PacketMove packetMove = new PacketMove
                            {
                                Packet = packet,
                                InventoriesInPacket = invGiveout
                            };
                            _orderCxt.PendingPacketChanges.Add(packetMove);
                            lastUsedCount++;
                        }
                    }

                    // The snapshot is refreshed even when nothing was added. It is not reset
                    // between packets, so items claimed by an earlier packet never show up as new
                    // for a later one.
                    invUsedFlags = invUsed.Select(a => a.IsUsed).ToArray();
                }
                while (lastUsedCount > 0);
            }

            // Items no rule claimed return to PendingChanges as loose moves.
            List<ProcessingData> invRemains = invUsed.Where(a => !a.IsUsed).ToList();

            foreach (ProcessingData invRemain in invRemains)
            {
                InventoryBase inventoryInvRemain = invRemain.Product as InventoryBase;
                _orderCxt.PendingChanges.Add(inventoryInvRemain);
            }
        }

        /// <summary>
        /// Same null guard as CalculateGiveouts, for the return direction.
        /// </summary>
        public void CalculateReturns()
        {
            var orderCxt = _orderCxt;
            if (orderCxt == null)
            {
                throw new InvalidOperationException();
            }
            CalculateReturns(orderCxt.PendingChanges, orderCxt.PendingPacketChanges);
        }

        /// <summary>
        /// Mirrors giving out for the client. Counts each returned item, finds the client's packets
        /// that are fully returned, then matches what is left against partly returned packets after
        /// discounting free stock.
        /// </summary>
        public void CalculateReturns(
            List<InventoryBase> pendingChanges,
            List<PacketMove> pendingPacketChanges)
        {
            List<InventoryBase> invAfterPvz = pendingChanges
                .Where(cng => cng.Owner.Id == _orderCxt.Client.Id)
                .ToList();

            if (invAfterPvz.Count > 0)
            {
                // Removal goes to the context's list by client Id, after the matching items were
                // copied.
                _orderCxt.PendingChanges.RemoveAll(a => a.Owner.Id == _orderCxt.Client.Id);
            }

            List<InventoryBase> invGivouts = pendingPacketChanges
                .SelectMany(packet => packet.InventoriesInPacket, (packet, inv) => new { packet, inv })
                .Where(a => a.packet.Packet.Owner.Id == _orderCxt.Client.Id)
                .Select(a => a.inv)
                .ToList();

            if (invGivouts.Count > 0)
            {
                _orderCxt.PendingPacketChanges.RemoveAll(a => a.Packet.Owner.Id == _orderCxt.Client.Id);
            }

            // Loose returned items come first, then items from the client's former packet moves.
            invAfterPvz.AddRange(invGivouts);

            List<Packet> packetsFull = new List<Packet>();
            List<Packet> packetsNonfull = new List<Packet>();
            // With nothing returned, both packet lists stay empty and the method ends with no
            // change.
            if (invAfterPvz.Count > 0)
            {
                //карта пакетов в наличии
                List<Packet> possiblePackets = _orderCxt.Client.FindAll<Packet>().Where(a => a.Amount > 0 &&
                    a.IsActive && a.PacketType.CheckRule != null && a.PacketType.CheckRule.Children.Any()).ToList();
                // Target stocks are loaded before the details' TargetStock values are read below.
                PacketHelper.LoadTargetStocks(possiblePackets);

                // Stock is read only from the owner of the first returned item, cast to
                // ParentStockBase. Only inventory cards with a positive amount are kept.
                IEnumerable<InventoryBase> scards = ((ParentStockBase)invAfterPvz.First().Owner).AccountStocks.Where(a => a is InventoryBase).Where(a => a.Amount > 0).ToList().OfType<InventoryBase>();
                Dictionary<InventoryBase, decimal> invQtyInStock = scards.ToDictionary(inventoryAStock => inventoryAStock, inventoryAStock => inventoryAStock.Amount);
                Dictionary<InventoryBase, decimal> invQtyInPackets = new Dictionary<InventoryBase, decimal>();
                // Adds up how many of each inventory card the client's candidate packets hold,
                // across all packets.
                foreach (var packet in possiblePackets)
                {
                    foreach (var packetDetail in packet.Details)
                    {
                        InventoryBase inventoryInPacket = packetDetail.TargetStock as InventoryBase;
                        if (inventoryInPacket != null)
                        {
                            decimal amount = packetDetail.Amount;
                            if (invQtyInPackets.ContainsKey(inventoryInPacket))
                            {
                                invQtyInPackets[inventoryInPacket] += amount;
                            }
                            else
                            {
                                invQtyInPackets.Add(inventoryInPacket, amount);
                            }
                        }
                    }
                }

                // получаем таблицу свободного инвентаря
                var invQtyReallyInStock = invQtyInStock.ToDictionary(entry => entry.Key, entry => entry.Value);
                // Subtracts packet contents from stock, matching by category Id and code rather
                // than by card identity, so only the first matching stock entry is reduced.
                // Example: stock 5, packets 3 gives 2 free; packets 5 removes the entry; packets 7
                // leaves -2 in place.
                foreach (KeyValuePair<InventoryBase, decimal> keyValuePair in invQtyInPackets)
                {
                    InventoryBase inventorySet = keyValuePair.Key;
                    decimal amountReallyInSet = keyValuePair.Value;
                    foreach (KeyValuePair<InventoryBase, decimal> kvStock in invQtyReallyInStock)
                    {
                        InventoryBase invStock = kvStock.Key;
                        if (inventorySet.ProcatCategory.Id == invStock.ProcatCategory.Id &&
                            inventorySet.Code == invStock.Code)
                        {
                            decimal remain = invQtyReallyInStock[invStock] - amountReallyInSet;
                            if (0 == remain)
                            {
                                // если количество осталось нулевое, то удаляем расчетный итем
                                invQtyReallyInStock.Remove(invStock);
                                // The break right after each change also keeps the loop from going
                                // on over the dictionary it just modified.
                                break;
                            }
                            else
                            {
                                invQtyReallyInStock[invStock] -= amountReallyInSet;
                                break; // хватило выборки инвентаря, выходим из цикла сразу
                            }
                        }
                    }
                }


                // FindFullPackets returns null only for an empty list, which cannot happen inside
                // this branch.
                packetsFull = FindFullPackets(possiblePackets, invAfterPvz);

                // Packets fully returned are excluded from the partial search, so no packet is
                // matched twice.
                var packets2 = possiblePackets.ToList();
                foreach (Packet packetFull in packetsFull)
                {
                    packets2.RemoveAll(a => a == packetFull);
                }

                // вычисляем количество возвращенного инвентаря
                Dictionary<InventoryBase, decimal> invQtyReturned = new Dictionary<InventoryBase, decimal>();
                // Each returned item counts as one unit of its card, whatever its own Amount is.
                foreach (InventoryBase inv in invAfterPvz)
                {
                    if (invQtyReturned.ContainsKey(inv))
                    {
                        invQtyReturned[inv]++;
                    }
                    else
                    {
                        invQtyReturned.Add(inv, 1);
                    }
                }

                // копия списка возвращенного инвентаря
                var invQtyWoFullRemained = invQtyReturned.ToDictionary(entry => entry.Key, entry => entry.Value);

                // отнимаем количество инвентаря, вх-го в целые заказы
                foreach (Packet packet in packetsFull)
                {
                    // Takes away what the full packets need. A card missing from the remainder
                    // throws, including one removed earlier when its count reached zero.
                    foreach (PacketDetail packetDetail in packet.Details)
                    {
                        InventoryBase invInPacket = packetDetail.TargetStock as InventoryBase;
                        if (invInPacket != null)
                        {
                            decimal amount = packetDetail.Amount;
                            if (invQtyWoFullRemained.ContainsKey(invInPacket))
                            {
                                decimal remain = invQtyWoFullRemained[invInPacket] - amount;
                                if (0 == remain)
                                {
                                    invQtyWoFullRemained.Remove(invInPacket);
                                }
                                else
                                {
                                    invQtyWoFullRemained[invInPacket] = remain;
                                }
                            }
                            else
                            {
                                throw new Exception("invQtyWoFull : Не хватает инвентарей");
                            }
                        }
                    }
                }

                var invQtyNonFullRemained = invQtyWoFullRemained.ToDictionary(a => a.Key, a => a.Value);
                var invQtyNonFullReturned = new Dictionary<InventoryBase, decimal>();
                // Returned units that free stock can account for are not assigned to partial
                // packets. Example: 3 units left and 1 free unit in stock with the same category
                // and code leaves 2 for partial matching; 1 left against 1 free leaves none.
                if (invQtyNonFullRemained.Count > 0 && invQtyReallyInStock.Count > 0)
                {
                    foreach (KeyValuePair<InventoryBase, decimal> invReturned in invQtyNonFullRemained)
                    {
                        InventoryBase inventory = invReturned.Key;
                        decimal amount = invReturned.Value;
                        bool categoryAndCodeWasFound = false;

                        foreach (KeyValuePair<InventoryBase, decimal> invInStock in invQtyReallyInStock)
                        {
                            InventoryBase inventoryStock = invInStock.Key;
                            decimal amountInStock = invInStock.Value;

                            if (inventoryStock.ProcatCategory.Id == inventory.ProcatCategory.Id &&
                                inventoryStock.Code == inventory.Code)
                            {
                                amount -= amountInStock;
                                if (amount > 0)
                                {
                                    invQtyNonFullReturned.Add(inventory, amount);
                                }

                                categoryAndCodeWasFound = true;
                                break;
                            }
                        }
                        // With no stock entry of the same category and code, all remaining units
                        // go to partial matching.
                        if (!categoryAndCodeWasFound)
                        {
                            invQtyNonFullReturned.Add(inventory, amount);
                        }
                    }
                }
                else
                {
                    // With nothing remaining or no free stock, the remainder is passed on
                    // unchanged.
                    invQtyNonFullReturned = invQtyNonFullRemained.ToDictionary(a => a.Key, a => a.Value);
                }
                packetsNonfull = FindNonfullPackets(packets2, invQtyNonFullReturned);
            }

            // Full packets come first, so they get first pick of returned items when the moves are
            // built.
            IEnumerable<Packet> packets = packetsFull.Concat(packetsNonfull);

            if (packets.Any())
            {
                foreach (Packet ret in packets)
                {
                    PacketMove mov = new PacketMove { Packet = ret };
                    foreach (PacketDetail detail in ret.Details)
                    {
                        // Details are matched to returned items by TargetStock Id. Each matched
                        // item is removed from the list, so no item lands in two moves.
                        InventoryBase reallyInv =
                            invAfterPvz.FirstOrDefault(a => detail.TargetStock != null && a.Id == detail.TargetStock.Id);

                        if (reallyInv != null)
                        {
                            mov.InventoriesInPacket.Add(reallyInv);
                            invAfterPvz.Remove(reallyInv);
                        }
                    }
                    // New moves go to the list passed in, while removals earlier in the method
                    // went to the context's list.
                    pendingPacketChanges.Add(mov);
                }
            }

            if (invAfterPvz.Count > 0)
            {
                // Whatever no packet detail claimed stays a loose pending change.
                _orderCxt.PendingChanges.AddRange(invAfterPvz);
            }
        }

        /// <summary>
        /// Returns the packets whose every detail with a target is fully covered by the returned
        /// items, in input order. Returns null, not an empty list, when nothing was returned.
        /// </summary>
        public List<Packet> FindFullPackets(IEnumerable<Packet> packets,
                                            IEnumerable<InventoryBase> invReturns)
        {
            if (!invReturns.Any())
            {
                return null;
            }

            List<Packet> possibPackets = new List<Packet>();

            //получем таблицу возвращенного инвентаря
            Dictionary<InventoryBase, decimal> inventoryReturnedAmounts = new Dictionary<InventoryBase, decimal>();
            foreach (InventoryBase inv in invReturns)
            {
                if (inventoryReturnedAmounts.ContainsKey(inv))
                {
                    inventoryReturnedAmounts[inv] += 1;
                }
                else
                {
                    inventoryReturnedAmounts.Add(inv, 1);
                }
            }
            // The sequence is materialised once, so target stock loading and the loop below see
            // the same packets.
            IList<Packet> data = packets as IList<Packet> ?? packets.ToList();

            PacketHelper.LoadTargetStocks(data);

            // Each packet is tested against a working copy of the counts and committed only on
            // success. Example: 2 skis returned, packet A needs 2 and packet B needs 1; A is
            // accepted and leaves 0, then B fails.
            foreach (Packet packet in data)
            {
                bool isPacketReturned = true;
                Dictionary<InventoryBase, decimal> invQtyReturnedFromPacket =
                    inventoryReturnedAmounts.ToDictionary(entry => entry.Key, entry => entry.Value);
                foreach (PacketDetail detail in packet.Details)
                {
                    // Details with no target stock are skipped and do not stop a packet from being
                    // accepted.
                    if (detail.TargetStock != null)
                    {
                        InventoryBase inventoryNonFull = detail.TargetStock as InventoryBase;
                        // A target that is not an inventory card fails the packet outright.
                        if (inventoryNonFull == null)
                        {
                            isPacketReturned = false;
                            break;
                        }

                        if (!invQtyReturnedFromPacket.ContainsKey(inventoryNonFull))
                        {
                            isPacketReturned = false;
                            break;
                        }

                        decimal index = invQtyReturnedFromPacket[inventoryNonFull];
                        decimal remain = index - detail.Amount;
                        if (remain >= 0)
                        {
                            invQtyReturnedFromPacket[inventoryNonFull] -= detail.Amount;
                        }
                        else
                        {
                            isPacketReturned = false;
                            break;
                        }
                    }
                }
                if (isPacketReturned)
                {
                    possibPackets.Add(packet);
                    // The counts after this packet's deduction become the new base, so later
                    // packets compete only for what is left.
                    inventoryReturnedAmounts =
                        invQtyReturnedFromPacket.ToDictionary(entry => entry.Key, entry => entry.Value);
                }
            }
            return possibPackets;
        }

        /// <summary>
        /// Treats a packet as partly returned when at least one of its inventory details is fully
        /// covered by the remaining counts. Uncovered details are ignored. The dictionary passed in
        /// is consumed in place, so the caller's copy changes.
        /// </summary>
        public List<Packet> FindNonfullPackets(
            IEnumerable<Packet> possiblePackets,
            Dictionary<InventoryBase, decimal> invQtyNonFullReturns)
        {
            List<Packet> ret = new List<Packet>();

            if (invQtyNonFullReturns.Count > 0)
            {
                foreach (var possiblePacket in possiblePackets)
                {
                    bool isPossiblePacket = false;
                    foreach (PacketDetail pktDetail in possiblePacket.Details)
                    {
                        InventoryBase invPacket = pktDetail.TargetStock as InventoryBase;
                        if (invPacket != null && invQtyNonFullReturns.ContainsKey(invPacket))
                        {
                            decimal amountReceived = invQtyNonFullReturns[invPacket];
                            decimal remain = amountReceived - pktDetail.Amount;
                            // A detail is taken only when enough units remain. Example: 1 unit
                            // left for a detail needing 2 takes nothing, while 3 left for 2 takes
                            // two and keeps 1.
                            if (remain >= 0)
                            {
                                isPossiblePacket = true;
                                if (remain > 0)
                                {
                                    invQtyNonFullReturns[invPacket] = remain;
                                }
                                // Keys that reach zero are removed, so later packets see the card
                                // as missing rather than as zero.
                                if (0 == remain)
                                {
                                    invQtyNonFullReturns.Remove(invPacket);
                                }
                            }
                        }
                    }
                    // Packets are tested in the order given, so earlier packets use up shared
                    // cards first.
                    if (isPossiblePacket)
                    {
                        ret.Add(possiblePacket);
                    }
                }
            }
            return ret;
        }
    }
}
