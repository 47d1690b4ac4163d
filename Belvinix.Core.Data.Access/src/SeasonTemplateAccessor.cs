/*
 * Keeps a SeasonTemplate in step with its SeasonTemplateDetail rows. Reads attach the detail rows
 * to their templates. Writes apply the pending detail additions and removals in the same
 * transaction as the template row. Insert, Update and Delete each open a transaction and call
 * ProcessDetails. On any exception they roll back and return 0 instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Mapping;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
    public abstract class SeasonTemplateAccessor : StockDataAccess<SeasonTemplate, SeasonTemplateAccessor>
    {

        public override SeasonTemplate SelectByKey(DbManager db, int id)
        {
            var obj = base.SelectByKey(db, id);
            if (obj != null)
            {
                // The loaded rows are appended to whatever Details already holds; the cast throws
                // if Details is not an ArrayList.
                var details = db.GetTable<SeasonTemplateDetail>()
                    .Where(_ => _.SeasonTemplateId == id)
                    .ToArray();
                ((ArrayList) obj.Details).AddRange(details);
                // Accepting changes after the AddRange keeps the loaded rows from looking like
                // newly added items, which ProcessDetails would otherwise insert again on the next
                // save.
                obj.AcceptChanges();
            }

            return obj;
        }

        public override int Insert(DbManager db, SeasonTemplate newObj)
        {
            var res = 0;
            try
            {
                db.BeginTransaction();
                // ProcessDetails copies newObj.Id into each new detail, so it has to run after the
                // insert that produces the template's key.
                res = InsertIndentity(db, newObj);
                ProcessDetails(db, newObj);
                newObj.AcceptChanges();
                db.CommitTransaction();
                return res;
            }
            catch (Exception)
            {
                // The exception is swallowed: the transaction is rolled back, the object's pending
                // edits are reverted, and the caller only sees 0.
                res = 0;
                db.RollbackTransaction();
                newObj.RejectChanges();
            }
            return res;
        }

        public override int Update(DbManager db, SeasonTemplate obj)
        {
            var res = 0;
            try
            {
                db.BeginTransaction();
                // Detail rows are written before the template row; the count returned is the one
                // from base.Update.
                ProcessDetails(db, obj);
                res = base.Update(db, obj);
                db.CommitTransaction();
            }
            catch (Exception)
            {
                res = 0;
                db.RollbackTransaction();
                obj.RejectChanges();
            }
            return res;
        }

        public override int Delete(DbManager db, SeasonTemplate obj)
        {
            var res = 0;
            try
            {
                db.BeginTransaction();
                // Pending detail inserts and deletes are still applied before the template row is
                // removed; on failure this path rolls back but does not call RejectChanges.
                ProcessDetails(db, obj);
                res = base.Delete(db, obj);
                db.CommitTransaction();
            }
            catch (Exception)
            {
                res = 0;
                db.RollbackTransaction();
            }
            return res;
        }

        private void ProcessDetails(DbManager db, SeasonTemplate obj)
        {
            // Each new detail gets the parent's Id stamped on it before it is inserted; for a
            // template with Id 7, every added detail is saved with SeasonTemplateId 7.
            foreach (SeasonTemplateDetail seasonTemplateDetail in obj.Details.NewItems)
            {
                seasonTemplateDetail.SeasonTemplateId = obj.Id;
                db.Insert(seasonTemplateDetail);
            }

            // Removed details are matched by the pair SeasonTemplateId and ActivityScheduleId, so
            // every row with both values is deleted.
            foreach (SeasonTemplateDetail seasonTemplateDetail in obj.Details.DelItems)
            {
                db.GetTable<SeasonTemplateDetail>()
                    .Where(_ =>_.SeasonTemplateId == seasonTemplateDetail.SeasonTemplateId
                        && _.ActivityScheduleId == seasonTemplateDetail.ActivityScheduleId)
                     .Delete();
            }
        }

        public override List<SeasonTemplate> SelectAll(DbManager db)
        {
            var res = base.SelectAll(db);
            var detailsAll = db.GetTable<SeasonTemplateDetail>()
                .ToList();
            // All detail rows come from one query, and MapResultSets attaches them to their
            // templates in memory, where SelectByKey runs a separate query per template.
            RelationsHelper.MapResultSets(db.MappingSchema, typeof(SeasonTemplate), res, typeof(SeasonTemplateDetail), detailsAll);
            return res;
        }
    }
}
