/*
 * Data accessors for booking account stocks and calendars. The booking accessors first let the
 * base class load an object, then reload its related objects by key through static accessors. For
 * a list, they fetch each relation in one batch by keys and link the results with
 * RelationsHelper.MapResultSets. The calendar accessor loads calendars together with their days
 * and day types and links them through BLToolkit MapResultSet relations. Insert and Prolongate
 * create one CalendarDay for each date not yet covered, inside InternalTransaction. Select methods
 * carry [Cache] and changing methods carry [ClearCache], and the overloads without a DbManager
 * hand off to the DbManager versions through Exec.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// T is the stock type loaded and P is its parent type, and A is constrained to the deriving
    /// accessor itself.
    /// </summary>
    public abstract class AnonimousBookingAccountStockAccessorBase<T, P, A> : AccountStockAccessorBase<T, P, A>
        where T : P
        where P : AnonimousBookingAccountStock
        where A : AnonimousBookingAccountStockAccessorBase<T, P, A>
    {        
        /// <summary>
        /// Static fields in a generic class exist once for each closed type, so each derived
        /// accessor has its own category accessor instance.
        /// </summary>
        private static readonly CategoryAccessor _categoryAccessor = StockDataAccess<Model.Accounting.Category, CategoryAccessor>.CreateInstance();
        
        protected override void DoUploadInternal(DbManager db, object obj)
        {
            // The base load runs first, so the stock's fields are filled before its relations are
            // replaced below.
            base.DoUploadInternal(db, obj);

            var accountStock = (AnonimousBookingAccountStock)obj;

            var parentStock = accountStock.Parent;
            if (parentStock != null)
            {
                // The parent's category is replaced with a fresh copy loaded by its id on the same
                // DbManager, so StockCategory must be non-null whenever Parent is set.
                parentStock.StockCategory = _categoryAccessor.SelectByKey(db, parentStock.StockCategory.Id);
            }

            // AcceptChanges marks the object unchanged so the relations swapped in above do not
            // count as edits; this is skipped while IsInMapping is true.
            if (!accountStock.IsInMapping)
            {
                accountStock.AcceptChanges();
            }
        }
    }

    /// <summary>
    /// All three type parameters are closed to the same stock type.
    /// </summary>
    public abstract class AnonimousBookingAccountStockAccessor : AnonimousBookingAccountStockAccessorBase<AnonimousBookingAccountStock, AnonimousBookingAccountStock, AnonimousBookingAccountStockAccessor>
    {
    }

    /// <summary>
    /// T becomes BookingAccountStock while the parent type stays AnonimousBookingAccountStock.
    /// </summary>
    public abstract class BookingAccountStockAccessor : AnonimousBookingAccountStockAccessorBase<BookingAccountStock, AnonimousBookingAccountStock, BookingAccountStockAccessor>
    {
        private static readonly ActivityBookingInfoAccessor _activityBookingInfoAccessor =
            StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>.CreateInstance();
        private static readonly AccountStockAccessor _accountStockAccessor = StockDataAccess<AccountStock, AccountStockAccessor>.CreateInstance();

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            base.DoUploadInternal(db, obj);
            var accountStock = (BookingAccountStock) obj;
            // ActivityBookingInfo.Id is read directly, so a loaded booking must already have an
            // ActivityBookingInfo.
            accountStock.ActivityBookingInfo = _activityBookingInfoAccessor.SelectByKey(db, accountStock.ActivityBookingInfo.Id);

            // The parent is swapped only when the lookup finds a row; if it returns null, the
            // existing Parent object is kept.
            AccountStock parent = accountStock.Parent == null ? null : _accountStockAccessor.SelectByKey(db, accountStock.Parent.Id);
            if (parent != null)
            {
                accountStock.Parent = parent;
            }

            if (!accountStock.IsInMapping)
            {
                accountStock.AcceptChanges();
            }
        }

        protected override void DoUploadInternal(DbManager db, IList list, System.Type type)
        {
            base.DoUploadInternal(db, list, type);
            // Items that are not BookingAccountStock are dropped by OfType, so only bookings get
            // their relations linked.
            var bookings = list.OfType<BookingAccountStock>().ToList();
            // One query loads the booking infos for the whole list instead of one query per
            // booking.
            var infos = _activityBookingInfoAccessor.SelectByKeys(db, bookings.Select(a => a.ActivityBookingInfo.Id).ToArray());
            RelationsHelper.MapResultSets(db.MappingSchema, typeof(BookingAccountStock), bookings, typeof(ActivityBookingInfo), infos);
            // Only bookings with a parent contribute ids, and null results are removed before
            // mapping.
            var parents = _accountStockAccessor.SelectByKeys(db, bookings.Where(b => b.Parent != null).Select(b => b.Parent.Id).ToArray()).Select(a => a).Where(a =>a != null).ToList();
            
            RelationsHelper.MapResultSets(db.MappingSchema, typeof(BookingAccountStock), bookings, typeof(AccountStock), parents);
        }

        public bool Exists(Activity activity)
        {
            // Hands off to the DbManager overload through Exec.
            return this.Exec(Exists, activity);
        }

        public bool Exists(DbManager dbManager, Activity activity)
        {
            // The condition follows booking info, then schedule, then activity, and is true if at
            // least one booking matches the activity's id.
            return dbManager.GetTable<BookingAccountStock>().Any(b => b.ActivityBookingInfo.ActivitySchedule.Activity.Id == activity.Id);
        }
    }

    public abstract class CalendarAccessor : StockDataAccess<Model.ScheduleObjects.Calendar, CalendarAccessor>
    {
        /// <summary>
        /// Runs three queries whatever the number of calendars: all calendars, every calendar day
        /// and every day type, then links them in memory.
        /// </summary>
        public override List<Model.ScheduleObjects.Calendar> SelectAll(DbManager db)
        {
            var calendars = base.SelectAll(db);
            var calendarDays = db.GetTable<Model.ScheduleObjects.CalendarDay>().ToList();
            var dayTypes = db.GetTable<Model.ScheduleObjects.DayType>().ToList();
            MapResultSets(calendars, calendarDays, dayTypes);
            return calendars;
        }

        [ClearCache]
        public override int Delete(DbManager db, [NotNull] Model.ScheduleObjects.Calendar calendar)
        {
            // Overridden only to add [ClearCache].
            return base.Delete(db, calendar);
        }

        public int Insert(Model.ScheduleObjects.Calendar newObj, Model.ScheduleObjects.DayType defaultDayType)
        {
            return this.Exec(Insert, newObj, defaultDayType);
        }

        /// <summary>
        /// Both arguments are required, and a calendar whose IsConsistent is already true is
        /// rejected.
        /// </summary>
        [ClearCache]
        public virtual int Insert(DbManager db, [Belvinix.Common.Misc.JetBrains.Annotations.NotNull] Model.ScheduleObjects.Calendar newObj, [Belvinix.Common.Misc.JetBrains.Annotations.NotNull] Model.ScheduleObjects.DayType defaultDayType)
        {
            if (newObj == null)
                throw new System.ArgumentNullException("newObj");
            if (defaultDayType == null)
                throw new System.ArgumentNullException("defaultDayType");
            if (newObj.IsConsistent)
                throw new System.ArgumentException("Календарь уже заполнен");
            // The lambda's return value, the row count from inserting the calendar, becomes
            // rowsTotal.
            var rowsTotal = this.InternalTransaction(db, () =>
            {
                try
                {
                    int rows = Insert(db, newObj);

                    var calendarDaysAccessor = CalendarDayAccessor.CreateInstance(db);
                    // The bound is inclusive. With End two days after Start, TotalDays is 2 and i
                    // runs 0, 1, 2, giving three candidate dates.
                    for (int i = 0; i <= (newObj.End - newObj.Start).TotalDays; i++)
                    {
                        var day = newObj.Start.AddDays(i);
                        // Dates the calendar already contains are skipped, so no date gets a
                        // second day.
                        if (!newObj.ContainsDateTime(day))
                        {
                            var calendarDay = Stock.CreateInstance<Model.ScheduleObjects.CalendarDay>();
                            calendarDay.Date = day;
                            calendarDay.DayType = defaultDayType;
                            calendarDay.Calendar = newObj;
                            calendarDaysAccessor.Insert(calendarDay);
                            newObj.Days.Add(calendarDay);
                        }
                    }
                    return rows;
                }
                catch (System.Exception)
                {
                    // Clears the in-memory day list on failure, and the bare throw keeps the
                    // original exception and stack.
                    newObj.Days.Clear();
                    throw;
                }
            });
            // Reached only on success, this marks the calendar and its day list as unchanged.
            newObj.AcceptChanges();
            newObj.Days.AcceptChanges();
            return rowsTotal;
        }

        private static void MapResultSets(System.Collections.IList calendars, System.Collections.IList calendarDays, System.Collections.IList dayTypes)
        {
            var calendarMapSet = new MapResultSet(typeof(Model.ScheduleObjects.Calendar), calendars);
            var calendarDayMapSet = new MapResultSet(typeof(Model.ScheduleObjects.CalendarDay), calendarDays);
            var dayTypeMapSet = new MapResultSet(typeof(Model.ScheduleObjects.DayType), dayTypes);

            // The calendar's Days collection and each day's Calendar back-reference are both
            // matched on CalendarId, and each day's DayType is matched on DayTypeId.
            calendarMapSet.AddRelation(calendarDayMapSet, "CalendarId", "CalendarId", "Days");
            calendarDayMapSet.AddRelation(calendarMapSet, "CalendarId", "CalendarId", "Calendar");
            calendarDayMapSet.AddRelation(dayTypeMapSet, "DayTypeId", "DayTypeId", "DayType");

            Map.ResultSets(calendarMapSet, calendarDayMapSet, dayTypeMapSet);
        }

        public List<Model.ScheduleObjects.CalendarDay> SelectCalendarDaysByCalendarId(DbManager db, int calendarId)
        {
            // Reads only the days of one calendar, unlike SelectAll, which reads every day.
            return db.GetTable<Model.ScheduleObjects.CalendarDay>().Where(_ => _.Calendar.Id == calendarId).ToList();
        }

        [Cache]
        public override Model.ScheduleObjects.Calendar SelectByKey(DbManager db, int id)
        {
            var res = base.SelectByKey(db, id);
            // Days are attached only when a calendar was found, so a missing key returns null.
            if (res != null)
                FillDays(db, res);
            return res;
        }

        [Cache]
        public virtual Model.ScheduleObjects.Calendar SelectFirst(DbManager db)
        {
            var calendars = Query.SelectAll(db);
            // An empty result gives null; otherwise the first calendar in query order is used.
            if (calendars .Count <= 0)
                return null;
            var calendar = calendars[0];
            FillDays(db, calendar);
            return calendar;
        }

        private void FillDays(DbManager db, Model.ScheduleObjects.Calendar calendar)
        {
            var days = SelectCalendarDaysByCalendarId(db, calendar.Id);
            // All day types are read on each call, while days are read only for this calendar.
            var dayTypes = Belvinix.Core.Data.Access.Base.StockDataAccess<Model.ScheduleObjects.DayType, DayTypeAccessor>.CreateInstance().SelectAll(db);
            MapResultSets(new ArrayList { calendar }, days, dayTypes);
        }

        public Model.ScheduleObjects.Calendar SelectFirst()
        {
            return this.Exec(SelectFirst);
        }
        
        [Cache]
        public virtual Model.ScheduleObjects.Calendar Select(DbManager db, System.DateTime day)
        {
            // Drops the time of day so the lookup matches on date alone.
            day = day.Date;
            var calendarDay = db.GetTable<Model.ScheduleObjects.CalendarDay>().Where(_ => _.Date == day).FirstOrDefault();

            if (calendarDay == null)
                return null;
            // Loads through SelectByKey so the returned calendar comes with its days filled.
            return SelectByKey(db, calendarDay.Calendar.Id);
        }

        public Model.ScheduleObjects.Calendar Select(System.DateTime day)
        {
            return this.Exec(Select, day);
        }

        public void Prolongate(Model.ScheduleObjects.Calendar calendar, System.DateTime dateTimeProlongation,
            Model.ScheduleObjects.DayType defaultDayType)
        {
            this.Exec(_ =>
            {
                this.Prolongate(_, calendar, dateTimeProlongation, defaultDayType);
                // The 1 is a placeholder value and is discarded.
                return 1;
            });
        }

        [ClearCache]
        public virtual void Prolongate(DbManager db, Model.ScheduleObjects.Calendar calendar, System.DateTime dateTimeProlongation,
            Model.ScheduleObjects.DayType defaultDayType)
        {
            this.InternalTransaction(db, () =>
            {
                System.DateTime day;
                var globalIdAccessor = new GlobalIdQuery(db);
                try
                {
                    // Accepting first sets a baseline, so RejectChanges in the catch undoes only
                    // the days added by this call.
                    calendar.Days.AcceptChanges();
                    // Starts at End itself (i = 0) and runs inclusively to dateTimeProlongation.
                    // With the target three days after End, dates End to End+3 are checked, and
                    // End is usually skipped as already contained.
                    for (int i = 0; i <= (dateTimeProlongation - calendar.End).TotalDays; i++)
                    {
                        day = calendar.End.AddDays(i);
                        if (!calendar.ContainsDateTime(day))
                        {
                            var calendarDay = Stock.CreateInstance<Model.ScheduleObjects.CalendarDay>();
                            calendarDay.Date = day;
                            calendarDay.DayType = defaultDayType;
                            calendarDay.Calendar = calendar;
                            globalIdAccessor.Insert(calendarDay);
                            calendar.Days.Add(calendarDay);
                        }
                    }
                    // End is changed and saved only after all new days are inserted.
                    calendar.End = dateTimeProlongation;
                    globalIdAccessor.Update(calendar);
                    calendar.Days.AcceptChanges();
                }
                catch (System.Exception)
                {
                    calendar.Days.RejectChanges();
                    throw;
                }

            });
        }

        /// <summary>
        /// Nested accessor that Insert uses to write the generated days.
        /// </summary>
        public class CalendarDayAccessor : StockDataAccess<Model.ScheduleObjects.CalendarDay, CalendarDayAccessor>
        {
        }

        /// <summary>
        /// Overridden only to add [ClearCache], so cached calendar selects are dropped after an
        /// insert.
        /// </summary>
        [ClearCache]
        public override int Insert(DbManager db, Model.ScheduleObjects.Calendar newObj)
        {
            return base.Insert(db, newObj);
        }

        /// <summary>
        /// Same as Insert: the override only adds [ClearCache].
        /// </summary>
        [ClearCache]
        public override int Update(DbManager db, Model.ScheduleObjects.Calendar obj)
        {
            return base.Update(db, obj);
        }
    }

    /// <summary>
    /// Closes CardAccessorBase for Card with CategoriedStockWithCode and adds no members.
    /// </summary>
    public abstract class CardAccessor : CardAccessorBase<Model.Base.Card, Model.Accounting.CategoriedStockWithCode, CardAccessor>
    {
    }
}
