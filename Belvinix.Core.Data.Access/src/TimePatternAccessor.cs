/*
 * Reads and writes time patterns through BLToolkit with method-level caching, where reads are
 * cached and writes clear that cache. Whole-table reads link every pattern to the minute-based
 * schedules in memory. Single-key reads swap a committed schedule for a freshly loaded one.
 * Updates also clear the abonement type, ticket type and category accessor caches, and the typed
 * and untyped inserts both end in the shared auto-increment query.
 */
namespace Belvinix.Core.Data.Access
{
   using System.Collections;
   using System.Collections.Generic;

   using Belvinix.Common;
   using Belvinix.Common.Misc.DataAccess.Base;
   using Belvinix.Core.Data.Access.Base;
   using Belvinix.Core.Data.Access.QueryObjects;
   using Belvinix.Core.Data.Model.Base;
   using Belvinix.Core.Data.Model.ScheduleObjects;

   using BLToolkit.Aspects;
   using BLToolkit.Data;
   using BLToolkit.DataAccess;

   public abstract class TimePatternAccessor : DataAccess<TimePattern, TimePatternAccessor>
   {
       #region Static Fields

       /// <summary>
       /// One instance is shared by Insert and, through it, SimpleInsert.
       /// </summary>
       private static readonly AutoIncrQuery<TimePattern> _autoIncQuery = new AutoIncrQuery<TimePattern>();

       #endregion

       #region Public Methods

       [Cache]
       public override List<TimePattern> SelectAll(DbManager db)
       {
           // Это быстрее, чем по id делать Schedule.SelectByKey()
           var data = base.SelectAll(db);

           // Необходимо, чтобы сверху в барсе была инициализация Макропрофилей, где уже заполнен кеш категорий абонементов, типов билетов
           var allSchedule =
               DataAccessor<Schedule, ScheduleAccessor>.CreateInstance().SelectAll(db, ScheduleType.Minutes);
           // Pairs each type with its loaded list so the mapping schema attaches the matching
           // Schedule objects to the patterns in memory instead of querying per pattern.
           RelationsHelper.MapResultSets(
               db.MappingSchema,
               new object[] { typeof(TimePattern), data, typeof(Schedule), allSchedule });

           return data;
       }

       [Cache]
       public override TimePattern SelectByKey(DbManager db, int id)
       {
           var entity = base.SelectByKey(db, id);

           // A missing pattern is returned as null, and an uncommitted schedule is left as loaded.
           if (entity != null && entity.Schedule.IsCommitted)
           {
               // Берем свежие значения для двух коммитах
               var realSchedule = DataAccessor<Schedule, ScheduleAccessor>.CreateInstance().SelectByKey(db, entity.Schedule.Id);
               if (realSchedule != null)
               {
                   entity.Schedule = realSchedule;
                   // Marks the swapped-in schedule as the unmodified state so a later Update does
                   // not treat the reload as a change.
                   entity.AcceptChanges();
               }
           }

           return entity;
       }

       /// <summary>
       /// Besides its own cache, this clears the caches of the abonement type, ticket type and
       /// category accessors so their cached reads are rebuilt after a pattern changes.
       /// </summary>
       [ClearCache]
       [ClearCache(typeof(AbonementTypeAccessor))]
       [ClearCache(typeof(TicketTypeAccessor))]
       [ClearCache(typeof(CategoryAccessor))]
       public override int Update(DbManager db, [NotNull] TimePattern obj)
       {
           return base.Update(db, obj);
       }

       [ClearCache]
       public override int Insert(DbManager db, [NotNull] TimePattern obj)
       {
           return _autoIncQuery.Insert(db, obj);
       }

       [Cache]
       public override object SimpleSelectByKey(DbManager db, int id)
       {
           return base.SimpleSelectByKey(db, id);
       }

       [Cache]
       public override IList SimpleSelectAll(DbManager db)
       {
           return base.SimpleSelectAll(db);
       }

       [ClearCache]
       public override int SimpleUpdate(DbManager db, object obj)
       {
           return base.SimpleUpdate(db, obj);
       }

       [ClearCache]
       public override int SimpleInsert(DbManager db, object newObj)
       {
           // Routes the untyped insert through Insert so the auto-increment path applies; an
           // object that is not a TimePattern fails the cast.
           return this.Insert(db, (TimePattern)newObj);
       }

       [ClearCache]
       public override int SimpleDelete(DbManager db, object obj)
       {
           return base.SimpleDelete(db, obj);
       }

       #endregion
}
}
