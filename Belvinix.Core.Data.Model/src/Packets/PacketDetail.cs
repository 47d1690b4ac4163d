/*
 * Defines one detail line of a packet, mapping PacketId to the owner's Id and AccountStockId to
 * the target stock's Id. The constructor gives it a blank Packet owner, so Owner.Id has an object
 * to map into.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.Packets
{
    [MapField("PacketId", "Owner.Id")]
    [MapField("AccountStockId", "TargetStock.Id")]
    [MapField("PacketDetailId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class PacketDetail : DetailStock<Packet, PacketDetail>, IHasTargetStock
    {
        protected PacketDetail()
        {
            Owner = Stock.CreateInstance<Packet>();
        }

        public abstract AccountStock TargetStock { get; set; }

        public abstract decimal Amount { get; set; }
    }
}
