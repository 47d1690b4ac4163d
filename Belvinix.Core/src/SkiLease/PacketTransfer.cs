/*
 * Transfer records for a packet and its contents. PacketTransfer pairs a packet description with a
 * list of detail transfers, and each detail holds an inventory description and its own
 * TransferBase amounts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class PacketTransfer : TransferBase
    {
        public PacketTransfer()
        {
            Details = new List<PacketDetailTransfer>();
        }

        [DataMember]
        public PacketDesc Packet { get; set; }
        [DataMember]
        public List<PacketDetailTransfer> Details { get; set; }
    }

    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class PacketDetailTransfer : TransferBase
    {
        [DataMember]
        public InventoryDesc Inventory;
        [DataMember]
        public bool IsReal;

        public PacketDetailTransfer(InventoryDesc entry = null)
        {
            Inventory = entry;
        }

        private decimal _amountClientAfter;

        /// <summary>
        /// Hides, rather than overrides, TransferBase.AmountClientAfter, so it applies only through
        /// a PacketDetailTransfer reference. For a return it gives the stored value; otherwise it
        /// gives AmountClient plus AmountTransfer, for example 2 + 1 = 3.
        /// </summary>
        public decimal AmountClientAfter
        {
            get
            {
                if (IsReturn)
                {
                    return _amountClientAfter;
                }
                return AmountClient + (IsReturn ? -AmountTransfer : AmountTransfer);
            }
            set { _amountClientAfter = value; }
        }
    }
}
