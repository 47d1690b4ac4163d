/*
 * Defines the commands an application working with cards is told to carry out, as a polymorphic
 * data contract hierarchy. Each concrete command derives from the empty abstract SkiLeaseCommand
 * and carries only the data it needs, such as a client, inventory, a message, an order or payment
 * data. The KnownType list on the base lets the data contract serializer write and rebuild each
 * listed subclass where a SkiLeaseCommand is declared, as in CodeProcessResult.Commands.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// A new command subclass must be added to this KnownType list; otherwise the data contract
    /// serializer cannot send it through a SkiLeaseCommand-typed member.
    /// </summary>
    [Serializable]
    [KnownType(typeof(CommandShowClientInfo))]
    [KnownType(typeof(CommandPrintContract))]
    [KnownType(typeof(CommandShowInventoryInfo))]
    [KnownType(typeof(CommandShowMessage))]
    [KnownType(typeof(CommandShowOrder))]
    [KnownType(typeof(CommandHideOrder))]
    [KnownType(typeof(CommandShowAutohirizedContext))]
    [KnownType(typeof(CommandCallCashier))]
    [KnownType(typeof(CommandPrintPayData))]
    [DataContract(Namespace = "http://vendor.example/ski2")]
    public abstract class SkiLeaseCommand
    {
    }

    [Serializable]
    [DataContract]
    public class CommandShowClientInfo : SkiLeaseCommand
    {
        [DataMember]
        public ClientDesc Client;
    }

    [Serializable]
    [DataContract]
    public class CommandPrintContract : SkiLeaseCommand
    {
        [DataMember]
        public ClientDesc Client;
    }

    [Serializable]
    [DataContract]
    public class CommandShowInventoryInfo : SkiLeaseCommand
    {
        [DataMember]
        public InventoryDesc Inventory;
    }

    [Serializable]
    [DataContract]
    public class CommandShowMessage : SkiLeaseCommand
    {
        [DataMember]
        public MainLogicMessage Message;
        public override string ToString()
        {
            // String concatenation with a null Message yields just the prefix, so this never
            // throws on a missing message.
            return "[CommandShowMessage] " + Message;
        }
    }


    [Serializable]
    [DataContract]
    public class CommandShowOrder : SkiLeaseCommand
    {
        [DataMember]
        public ShowOrderPack Order;
    }

    /// <summary>
    /// Has no members: the command type alone tells the receiver what to do.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CommandHideOrder : SkiLeaseCommand
    {
    }

    [Serializable]
    [DataContract]
    public class CommandShowAutohirizedContext : SkiLeaseCommand
    {
        [DataMember]
        public string ProcatServiceName;
    }

    [Serializable]
    [DataContract]
    public class CommandCallCashier : SkiLeaseCommand
    {
        /// <summary>
        /// These fields carry DataMember because the class is a DataContract, so the data contract
        /// serializer sends them.
        /// </summary>
        [DataMember]
        public int ClientId;
        [DataMember]
        public int CurrencyId;
        [DataMember]
        public decimal Amount;
        [DataMember]
        public bool ClientHasMoneyForPledge;
    }

    [Serializable]
    [DataContract]
    [XmlInclude(typeof(ClientPayData))]
    public class CommandPrintPayData : SkiLeaseCommand
    {
        /// <summary>
        /// With a DataMember this field is sent by the data contract serializer. The
        /// XmlInclude covers only XML serialization.
        /// </summary>
        [DataMember]
        public ClientPayData PayData;
    }
}
