/*
 * Saves Kursovka rows together with their KursovkaDetail child rows, and loads them back with
 * details and the owning SuperAccount attached. Every write passes through ProcessDetails, which
 * uses the Details list's change tracking to insert new details, update dirty ones and delete
 * removed ones. Delete first removes the details by owner id and then removes the parent. Reads go
 * through DoUploadInternal: for a list, it batches the detail queries per owning account and links
 * the objects with MapResultSet relations; for a single object, it fills Details inside
 * BeginMapping/EndMapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Kursovki;

namespace Belvinix.Core.Data.Access
{
    public abstract class KursovkaAccessor : StockDataAccess<Kursovka, KursovkaAccessor>
    {
        public override int Insert(DbManager db, Kursovka newObj)
        {
            // The parent row is inserted before its details are processed, and the method returns
            // 1 rather than an affected-row count.
            InsertLinqIdentity(db, newObj);
            ProcessDetails(db, newObj);
            newObj.AcceptChanges();
            return 1;
        }

        public override int Update(DbManager db, Kursovka obj)
        {
            ProcessDetails(db, obj);
            return base.Update(db, obj);
        }

        public override int Delete(DbManager db, Kursovka obj)
        {
            DeleteDetails(db, obj);
            return base.Delete(db, obj);
        }

        /// <summary>
        /// The delete matches on Owner.Id, so every detail row of this kursovka in the table is
        /// removed, not only the ones loaded into Details.
        /// </summary>
        private static void DeleteDetails(DbManager db, Kursovka obj)
        {
            db.GetTable<KursovkaDetail>()
              .Where(_ => _.Owner.Id == obj.Id)
              .Delete();
        }

        private static void ProcessDetails(DbManager db, Kursovka obj)
        {
            foreach (KursovkaDetail detail in obj.Details.NewItems)
            {
                // Each new detail is inserted with identity, and the returned key is converted to
                // int and stored on the detail. AcceptChanges then clears its dirty state, so the
                // loop below does not update it again.
                detail.Invalidate();
                int newId = Convert.ToInt32(db.InsertWithIdentity(detail));
                detail.Id = newId;
                detail.AcceptChanges();
            }

            foreach (KursovkaDetail detail in obj.Details)
            {
                if (detail.IsDirty)
                {
                    db.Update(detail);
                }
            }
            // These are the details removed from the list since the last AcceptChanges.
            foreach (KursovkaDetail detail in obj.Details.DelItems)
            {
                db.Delete(detail);
            }
            // This clears the NewItems/DelItems tracking so that a later save does not insert or
            // delete the same details again.
            obj.Details.AcceptChanges();
        }

        public override List<Kursovka> SelectAll(DbManager db)
        {
            List<Kursovka> list = base.SelectAll(db);
            DoUploadInternal(db, list);
            return list;
        }

        public override Kursovka SelectByKey(DbManager db, int id)
        {
            Kursovka obj = base.SelectByKey(db, id);

            // SelectByKey can yield null when no row exists; detail loading is skipped in that
            // case.
            if (obj != null)
            {
                DoUploadInternal(db, obj);
            }

            return obj;
        }

        public List<Kursovka> SelectAll(DbManager db, int clientId)
        {
            List<Kursovka> result = (from _ in db.GetTable<Kursovka>() where _.Owner.Id == clientId select _).ToList();
            DoUploadInternal(db, result);
            return result;
        }

        public List<Kursovka> SelectAll(int clientId)
        {
            // Runs the db overload above through the base Exec helper, passing clientId on.
            return this.Exec(SelectAll, clientId);
        }

        private void DoUploadInternal(DbManager db, List<Kursovka> list)
        {
            // Kursovkas are grouped by owning account id; for example, owners 5, 5 and 7 give two
            // groups, which means two detail queries and two account lookups.
            var groups = from k in list
                         group k by k.Owner.Id into gr
                         select new { Key = gr.Key, List = gr.ToList() };

            var accountAccessor = SuperAccountAccessor.CreateInstance();
            foreach (var gr in groups)
            {
                // The join pulls details for all of this owner's kursovkas in the database, not
                // only those in the list. MapResultSets then attaches each detail to the matching
                // listed kursovka.
                var details = from kd in db.GetTable<KursovkaDetail>()
                              join k in db.GetTable<Kursovka>()
                              on kd.Owner.Id equals k.Id
                              where k.Owner.Id == gr.Key
                              select kd;

                var detailsList = details.ToList();
                MapResultSet detailsResult = new MapResultSet(typeof(KursovkaDetail), detailsList);
                MapResultSet kursovkasResult = new MapResultSet(typeof(Kursovka), gr.List);

                // The two relations link the objects in both directions by KursovkaId, filling
                // each detail's Owner and each kursovka's Details.
                detailsResult.AddRelation(kursovkasResult, "KursovkaId", "KursovkaId", "Owner");
                kursovkasResult.AddRelation(detailsResult, "KursovkaId", "KursovkaId", "Details");

                // One SuperAccount is loaded per group and shared by every kursovka in that group.
                SuperAccount superAccount = accountAccessor.SelectByKey(db, gr.Key);
                foreach (var k in gr.List)
                {
                    k.Owner = superAccount;
                }

                db.MappingSchema.MapResultSets(detailsResult, kursovkasResult);
            }
        }

        private void DoUploadInternal(DbManager db, Kursovka obj)
        {
            InitContext initContext = new InitContext {MappingSchema = db.MappingSchema};
            List<KursovkaDetail> details = (from _ in db.GetTable<KursovkaDetail>() where _.Owner.Id == obj.Id select _).ToList();
            obj.BeginMapping(initContext);
            details.ForEach(
                a =>
                {
                    obj.Details.Add(a);
                    a.Owner = obj;
                });
            // This replaces the Owner reference, which carries only an id, with the full
            // SuperAccount loaded by that id.
            obj.Owner = SuperAccountAccessor.CreateInstance().SelectByKey(db, obj.Owner.Id);
            // Accepting changes stops the freshly loaded details from counting as NewItems, so a
            // later Update does not insert them again.
            obj.Details.AcceptChanges();
            obj.EndMapping(initContext);
        }
    }
}
