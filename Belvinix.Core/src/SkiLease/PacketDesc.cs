/*
 * Describes a rental packet for transport. FromPacket copies the packet's type, id, owner and
 * number, and starts Details as an empty list for inventory entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class PacketDesc
    {
        [DataMember, DisplayName("Категория")]
        public string Category { get; set; }
        [DataMember, DisplayName("Номер пакета")]
        public decimal Number { get; set; }
        /// <summary>
        /// A public field rather than a property, but still a DataMember; FromPacket sets it to an
        /// empty list.
        /// </summary>
        [DataMember]
        public List<InventoryDesc> Details;

        [DataMember]
        public int CategoryId { get; set; }
        [DataMember]
        public int OwnerId { get; set; }
        [DataMember, DisplayName("Имя владельца")]
        public string OwnerName { get; set; }
        [DataMember]
        public int StockId { get; set; }
        [DataMember]
        public decimal AmountAfter { get; set; }


        public static PacketDesc FromPacket(Packet packet)
        {
            // PacketType and Owner are read without checks, so both must be present on the packet.
            var result = new PacketDesc
            {
                Category = packet.PacketType.Name,
                CategoryId = packet.PacketType.Id,
                StockId = packet.Id,
                OwnerId = packet.Owner.Id,
                OwnerName = packet.Owner.Name,
                Number = packet.Number,
                Details = new List<InventoryDesc>()
            };
            return result;
        }
    }
}
