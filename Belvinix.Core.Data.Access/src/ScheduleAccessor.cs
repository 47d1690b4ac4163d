/*
 * Reads and writes schedules together with their timing intervals through BLToolkit. A load
 * fetches the schedule rows, then the TimingInterval rows whose ScheduleId matches each schedule,
 * appends them to TimingIntervals and calls AcceptChanges. Every write runs inside
 * InternalTransaction. Insert creates the row with InsertUniqueId and then reuses Update, which
 * saves the schedule and replays the interval collection's new, deleted and dirty items. Delete
 * removes a schedule's intervals before the schedule row.
 */
using System.Collections.Generic;
using BLToolkit.Aspects;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.ScheduleObjects;
using BLToolkit.Data;
using Belvinix.Common;
using System.Linq;
using GlobalSchedule = Belvinix.Core.Data.Model.ScheduleObjects.Schedule;

namespace Belvinix.Core.Data.Access
{
    public abstract class ScheduleAccessor : DataAccess<GlobalSchedule, ScheduleAccessor>
    {

        /// <summary>
        /// The BLToolkit Cache aspect keeps the returned schedule for up to five minutes, so a
        /// caller may receive an object loaded earlier instead of a fresh read.
        /// </summary>
        [Cache(MaxMinutes = 5)]
        public override GlobalSchedule SelectByKey(DbManager db, int id)
        {
            var result = new SqlQuery(db).SelectByKey<GlobalSchedule>(db, id);
            if (result != null)
            {
                var timingIntervals = SelectAllTimingIntervalsByScheduleId(db, result.Id);
                if (timingIntervals != null)
                    result.TimingIntervals.AddRange(timingIntervals);
                result.AcceptChanges();

            }
            return result;
        }

        public override List<GlobalSchedule> SelectAll(DbManager db)
        {
            // Only the two timetable types are gathered, with-cycle rows first, and rows of any
            // other ScheduleType are left out.
            var result = new List<GlobalSchedule>();
            result.AddRange(SelectAllByType(db, ScheduleType.TimetableWithCycle));
            result.AddRange(SelectAllByType(db, ScheduleType.TimetableWithoutCycle));
            return result;
        }

        public virtual List<GlobalSchedule> SelectAll(ScheduleType scheduleType)
        {
            return this.Exec(SelectAll, scheduleType);
        }

        public virtual List<GlobalSchedule> SelectAll(DbManager db, ScheduleType scheduleType)
        {
            // Unlike the single-argument SelectAll, this overload also fills each schedule's
            // intervals through LoadSchedules.
            var result = SelectAllByType(db, scheduleType);
            LoadSchedules(db, result);
            return result;
        }

        private void LoadSchedules(DbManager db, IEnumerable<GlobalSchedule> schedules)
        {
            var query = new SqlQuery(db);
            foreach (var schedule in schedules)
            {
                var timingIntervals = SelectAllTimingIntervalsByScheduleId(db, schedule.Id);
                if (timingIntervals != null)
                {
                    // Change notification is switched off for the bulk append and switched back on
                    // afterwards, and AcceptChanges follows for each schedule.
                    schedule.TimingIntervals.NotifyChanges = false;
                    schedule.TimingIntervals.AddRange(timingIntervals);
                    schedule.TimingIntervals.NotifyChanges = true;
                    schedule.AcceptChanges();
                }
            }
        }

        public override int Insert(DbManager db, [NotNull] GlobalSchedule newObj)
        {
            return this.InternalTransaction(db, () =>
            {
                // InsertUniqueId supplies the return value. Update then writes the schedule's
                // fields and inserts each interval from NewItems with ScheduleId set to the
                // schedule's Id, so one Insert call stores the schedule and its intervals.
                var result = InsertUniqueId(newObj);
                Update(db, newObj);
                newObj.AcceptChanges();
                return result;
            });
        }

        public override int Update(DbManager db, [NotNull] GlobalSchedule obj)
        {
            return this.InternalTransaction(db, () =>
            {
                var query = new GlobalIdQuery(db);
                var result = query.Update(obj);
                // Intervals are handled in a fixed order: new ones receive the parent Id before
                // they are inserted, removed ones are deleted, and then each remaining dirty
                // interval is updated. The returned count covers only the schedule row.
                foreach (TimingInterval added in obj.TimingIntervals.NewItems)
                {
                    added.ScheduleId = obj.Id;
                    query.Insert(added);
                }
                foreach (TimingInterval deleted in obj.TimingIntervals.DelItems)
                {
                    query.Delete(deleted);
                }
                foreach (TimingInterval timingInterval in obj.TimingIntervals)
                {
                    if (timingInterval.IsDirty)
                    {
                        query.Update(timingInterval);
                    }
                }
                // This runs only after the loops, because they read NewItems, DelItems and
                // IsDirty.
                obj.AcceptChanges();
                return result;
            });
        }

        public override int Delete(DbManager db, [NotNull] GlobalSchedule obj)
        {
            return this.InternalTransaction(db, () =>
            {
                // Child intervals are deleted before the schedule row, and only the schedule
                // delete's count is returned.
                DeleteAllTimingIntervalsByScheduleId(db, obj.Id);
                return Query.Delete(db, obj);
            });
        }

        private static List<TimingInterval> SelectAllTimingIntervalsByScheduleId(DbManager db, int scheduleId)
        {
            return db.GetTable<TimingInterval>().Where(@_ => @_.ScheduleId == scheduleId).ToList();
        }

        private static int DeleteAllTimingIntervalsByScheduleId(DbManager db, int scheduleId)
        {
            return db.GetTable<TimingInterval>().Where(@_ => @_.ScheduleId == scheduleId).Delete();
        }

        private static List<GlobalSchedule> SelectAllByType(DbManager db, ScheduleType scheduleType)
        {
            return db.GetTable<GlobalSchedule>().Where(@_ => @_.ScheduleType == scheduleType).ToList();
        }
    }
}
