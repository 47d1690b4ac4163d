/*
 * Replaces placeholder target stocks in packet details with full records from the database. Each
 * detail whose TargetStock is set but not loaded is reloaded by Id through one shared DbManager
 * and marked fully loaded. Details with no target stock, an already loaded one, or an Id the
 * database does not return keep their current value.
 */
using System.Collections.Generic;

using BLToolkit.Data;

using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.SkiLease.Packets
{
    public class PacketHelper
    {
        public static void LoadTargetStocks(IEnumerable<Packet> packets)
        {
            using (DbManager db = new DbManager())
            {
                var accessor = InventoryBaseAccessor.CreateInstance(db);
                foreach (var packet in packets)
                {
                    foreach (PacketDetail detail in packet.Details)
                    {
                        if (detail.TargetStock != null && detail.TargetStock.LoadState == StockLoadState.NONE)
                        {
                            InventoryBase targetStock = accessor.SelectByKey(detail.TargetStock.Id);
                            if (targetStock != null)
                            {
                                detail.TargetStock = targetStock;
                                detail.TargetStock.LoadState = StockLoadState.ALL;
                            }
                        }
                    }
                }
            }
        }
    }
}
