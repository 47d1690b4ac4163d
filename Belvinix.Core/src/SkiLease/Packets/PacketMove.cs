/*
 * Pairs a packet with the inventory items placed in it. The constructor starts the list empty, so
 * it is non-null unless a caller assigns null.
 */
using System.Collections.Generic;

using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Procat;

namespace Belvinix.Core.SkiLease.Packets
{
    public class PacketMove
    {
        public PacketMove()
        {
            InventoriesInPacket = new List<InventoryBase>();
        }

        public Packet Packet
        {
            get;
            set;
        }

        public List<InventoryBase> InventoriesInPacket
        {
            get;
            set;
        }
    }
}
