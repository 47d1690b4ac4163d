/*
 * Loads and writes timing schedules, each tied to a target by TargetId and a StockName type, and
 * fills in their day type and timing interval. Single-key reads replace those two references one
 * by one. List reads go through Upload, which loads all day types plus the intervals joined to the
 * same query and links them with the mapping schema. Inserts use auto-increment and mark the
 * object unchanged, while deletes remove every schedule of one target in a single statement. The
 * overloads without a DbManager hand the DbManager-taking overload to Exec.
 */
namespace Belvinix.Core.Data.Access
{
   using System.Collections.Generic;
   using System.Linq;

   using Belvinix.Common;
   using Belvinix.Common.Misc.DataAccess.Base;
   using Belvinix.Core.Data.Access.Base;
   using Belvinix.Core.Data.Access.QueryObjects;
   using Belvinix.Core.Data.Model.Base;
   using Belvinix.Core.Data.Model.ScheduleObjects;

   using BLToolkit.Data;
   using BLToolkit.Data.Linq;

   public abstract class TimingScheduleAccessor : StockDataAccessNew<TimingSchedule, TimingScheduleAccessor>
   {
       #region Public Methods

       public override int Insert(DbManager db, TimingSchedule newObj)
       {
           var autoIncQuery = new AutoIncrQuery<TimingSchedule>();
           var result = autoIncQuery.Insert(db, newObj);
           // Clears change tracking so the freshly inserted object is not seen as modified.
           newObj.AcceptChanges();
           return result;
       }

       public override TimingSchedule SelectByKey(DbManager db, int id)
       {
           var res = base.SelectByKey(db, id);
           if (res == null)
               return res;

           // Replaces the DayType and Interval loaded with the schedule by full records fetched by
           // their Id; if a lookup finds nothing, the original reference is kept.
           var dayType = DayTypeAccessor.CreateInstance().SelectByKey(db, res.DayType.Id);
           if (dayType != null)
           {
               res.DayType = dayType;
           }

           var timingInterval = db.GetTable<TimingInterval>().Where(_ => _.Id == res.Interval.Id).FirstOrDefault();
           if (timingInterval != null)
           {
               res.Interval = timingInterval;
           }

           res.AcceptChanges();
           return res;
       }

       public override List<TimingSchedule> SelectAll(DbManager db)
       {
           var res = base.SelectAll(db);
           // Passes the whole table as the query, so intervals are joined against every schedule.
           Upload(db, db.GetTable<TimingSchedule>(), res);
           return res;
       }

       public List<TimingSchedule> Select(DbManager db, int targetId, StockName targetType)
       {
           var q = db.GetTable<TimingSchedule>().Where(_ => _.TargetId == targetId &&
                 _.TargetType == targetType);
           var res = q.ToList();
           this.Upload(db, q, res);
           return res;
       }

       public List<TimingSchedule> Select(DbManager db, System.Linq.IQueryable<int> ids, StockName targetType)
       {
           // ids stays an IQueryable, so Contains becomes part of the SQL query rather than an
           // in-memory check.
           var q = db.GetTable<TimingSchedule>().Where(_ => ids.Contains(_.TargetId) &&
                 _.TargetType == targetType);
           var res = q.ToList();
           this.Upload(db, q, res);
           return res;
       }

       public List<TimingSchedule> Select(int targetId, StockName targetType)
       {
           return this.Exec(this.Select, targetId, targetType);
       }

       private void Upload(DbManager db, IQueryable<TimingSchedule> q, List<TimingSchedule> res)
       {
           // Skips both lookups when nothing was selected.
           if (res.Count == 0)
           {
               return;
           }

           var dayTypes = DayTypeAccessor.CreateInstance().SelectAll(db);
           // Joining on q fetches only the intervals referenced by the selected schedules rather
           // than the whole interval table.
           var timingIntrevals = db.GetTable<TimingInterval>()
               .Join(q, i => i.Id, s => s.Interval.Id, (i, s) => i)
               .ToList();
                 
           RelationsHelper.MapResultSets(
               db.MappingSchema,
               new object[] { typeof(TimingSchedule), res, typeof(DayType), dayTypes, typeof(TimingInterval), timingIntrevals });
       }

       public int Delete(DbManager db, int targetId, StockName targetType)
       {
           return db.GetTable<TimingSchedule>().Where(_ => _.TargetId == targetId &&
                 _.TargetType == targetType).Delete();
       }

   public int Delete(int targetId, StockName targetType)
   {
       return this.Exec(Delete, targetId, targetType);
       }

       #endregion
   }
}
