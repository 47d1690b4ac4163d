/*
 * Saves packets together with their detail rows and loads those details back when packets are
 * read. Insert and update save the packet through the base accessor first and then write new and
 * dirty details, while delete removes the details before the packet. The batch upload groups
 * packets by owner and links details to packets in memory, and the single-object upload marks
 * details and the packet as loaded inside a mapping scope.
 */
namespace Belvinix.Core.Data.Access
{
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using BLToolkit.Mapping;
    using BLToolkit.Data;
    using BLToolkit.Reflection;
    using Belvinix.Core.Data.Model.Packets;
    using System;
    using Belvinix.Core.Data.Model.Base;
    using System.Data;
    using BLToolkit.Data.Linq;

    public abstract class PacketAccessor : Base.AccountStockAccessorBase<Packet, AccountStock, PacketAccessor>
    {
        #region Private methods

        protected override int InsertInternal(DbManager db, Packet newObj)
        {
            int result = base.InsertInternal(db, newObj);
            // Runs after the base insert, so the packet row is written before its details.
            ProcessDetails(db, newObj);
            return result;
        }

        protected override int UpdateInternal(DbManager db, Packet obj)
        {
            int result = base.UpdateInternal(db, obj);
            ProcessDetails(db, obj);
            return result;
        }

        protected override int DeleteInternal(DbManager db, Packet obj)
        {
            // Details are removed first, so no detail row is left pointing at a removed packet.
            DeleteDetails(db, obj);
            return base.DeleteInternal(db, obj);
        }

        private static void DeleteDetails(DbManager db, Packet obj)
        {
            db.GetTable<PacketDetail>().Where(_ => _.Owner.Id == obj.Id).Delete();
        }

        private static void ProcessDetails(DbManager db, Packet obj)
        {
            // Вставляем новые
            foreach (PacketDetail item in obj.Details.NewItems)
            {
                // The identity value comes back as an object, so it is converted and stored on the
                // detail.
                int id = Convert.ToInt32(db.InsertWithIdentity(item));
                item.Id = id;
                item.AcceptChanges();
            }
            // Обновляем старые
            foreach (var item in obj.Details)
                if (item.IsDirty)
                {
                    db.Update(item);
                }
            // Resets the collection's change tracking once every new and dirty detail has been
            // written.
            obj.Details.AcceptChanges();
        }

        #endregion

        #region Private methods: Загруженные партии

        protected override void DoUploadInternal(DbManager db, IList list, Type type)
        {
            #region Грузим детали накладных

            //Группируем пакеты по владельцу
            var groups = list.Cast<Packet>().GroupBy(p => p.Owner.Id)
                .Select(gr => new { gr.Key, List = gr.ToList() }).ToList();

            //Для каждой группы грузим детали
            groups.ForEach(gr =>
                {
                    // Joins through the packet and filters by the packet's owner, so one query per
                    // owner fetches the details of all that owner's packets.
                    var details = db.GetTable<PacketDetail>()
                        .Join(db.GetTable<Packet>(), kd => kd.Owner.Id, k => k.Id, (kd, k) => new { kd, k })
                        .Where(@__ => @__.k.Owner.Id == gr.Key).Select(@__ => @__.kd).ToList();

                    var mkd = new MapResultSet(typeof (PacketDetail), details);
                    var mk = new MapResultSet(typeof (Packet), gr.List);

                    // A detail's AccountStockId is matched to a packet's PacketId, filling the
                    // detail's Owner and the packet's Details.
                    mkd.AddRelation(mk, "AccountStockId", "PacketId", "Owner");
                    mk.AddRelation(mkd, "PacketId", "AccountStockId", "Details");

                    db.MappingSchema.MapResultSets(new[] { mkd, mk });
                });

            #endregion

            // Details are attached before the base upload runs.
            base.DoUploadInternal(db, list, type);
        }

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            Packet p0 = (Packet)obj;

            var initContext = new InitContext
            {
                MappingSchema = db.MappingSchema
            };

            var details = db.GetTable<PacketDetail>().Where(_ => _.Owner.Id == p0.Id).ToList();

            p0.BeginMapping(initContext);

            // Each loaded detail is pointed at this packet and marked with the IsState load state.
            details.ForEach(a => { a.Owner = p0; a.LoadState = StockLoadState.IsState; });

            base.DoUploadInternal(db, p0);

            // Accepting changes here keeps the freshly loaded details from being saved again as
            // changes.
            p0.Details.AcceptChanges();
            p0.LoadState = StockLoadState.AllLoaded;
            p0.EndMapping(initContext);
        }

        #endregion

    }
}
