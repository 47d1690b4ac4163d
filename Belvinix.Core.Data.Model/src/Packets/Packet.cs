/*
 * Defines an abstract account stock that groups packet details under a packet type category. The
 * constructor sets a fresh type and an empty details collection bound to this packet, then accepts
 * changes so both assignments leave no pending edits.
 */
using System;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;

namespace Belvinix.Core.Data.Model.Packets
{
    /// <summary>
    /// The AccountStockId column is mapped onto Id.
    /// </summary>
    [Uploadable]
    [MapField("AccountStockId","Id")]
    [System.Diagnostics.DebuggerDisplay("{StockType} #{Id}. {StockCategory.Name}"+
    " Details: {Details.Count}, Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}")]
    public abstract class Packet : AccountStock, IHasDetails<Packet, PacketDetail>
    {
        internal const string DbgDisplayPostfix = " Details: {Details.Count}, Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}";

        protected Packet()
        {
            PacketType = TypeAccessor<PacketType>.CreateInstance();
            // Passing this lets the collection know which packet owns its details.
            Details = new DetailsCollection<Packet, PacketDetail>(this);
            AcceptChanges();
        }

        public PacketType PacketType 
        {
            get
            {
                return (PacketType)StockCategory;
            }
            set
            { 
                StockCategory = value;
            }
        }

        /// <summary>
        /// MapIgnore keeps Number out of database mapping.
        /// </summary>
        [MapIgnore]
        public decimal Number {get; set;}

        [MapIgnore]
        public override string Name
        {
            get
            {
                // A missing category yields an empty name instead of a null dereference.
                return StockCategory == null ? String.Empty : StockCategory.Name;
            }
            set
            { }
        }

        /// <summary>
        /// The private setter means the collection is only replaced in the constructor.
        /// </summary>
        public DetailsCollection<Packet, PacketDetail> Details { get; private set; }
    }
}
