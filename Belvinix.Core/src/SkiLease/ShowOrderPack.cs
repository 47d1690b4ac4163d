/*
 * Carries an order view for a client application as a data contract. It lists the packets and
 * inventory the client holds, the inventory still at the organisation, the planned inventory and
 * packet transfers, and the client id. It is the payload of CommandShowOrder.Order, and only the
 * members marked DataMember are serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Core.SkiLease
{
    [DataContract(Namespace = "http://vendor.example/ski2")]
    [Serializable]
    public class ShowOrderPack
    {
        // у клиента абонементы
        [DataMember]
        public List<PacketDesc> PacketAtClient { get; set; }

        // у клиентакомплект
        [DataMember]
        public List<InventoryDesc> AtClient { get; set; }

        // в заведении
        [DataMember]
        public List<InventoryDesc> AtOrg { get; set; }

        // переносин временной интервал
        [DataMember]
        public List<InventoryTransfer> PlannedTransfers { get; set; }

        // переносин абонемент
        [DataMember]
        public List<PacketTransfer> PlannedPacketTransfers { get; set; }
        
        [DataMember]
        public int ClientId { get; set; }
    }
}
