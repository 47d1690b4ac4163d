/*
 * Reads and writes activity schedules through BLToolkit and adds booking-related queries on top of
 * the base stock accessor. Each public overload without a DbManager passes its DbManager-taking
 * counterpart to Exec, and the DbManager overloads hold the logic. The loaders return schedules
 * together with their Activity and Place, either through joins in the query or through
 * MapResultSets. The booking queries group booking rows per schedule to count booked places
 * against each schedule's reserve quantity, and they filter bookings by status through the
 * predicates at the end.
 */
namespace Belvinix.Core.Data.Access
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;

    using BLToolkit.Data.Linq;
    using BLToolkit.DataAccess;

    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Access.Base;
    using Belvinix.Core.Data.Model;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.PlaceBooking;
    using Belvinix.Core.Data.Model.ServicePoints;
    using Belvinix.Core.Data.Model.Tariffs;

    public abstract partial class ActivityScheduleAccessor : StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>
    {
        /// <summary>
        /// A single static category accessor shared by all instances; SelectByKeysAlternate uses it
        /// to load every category for relation mapping.
        /// </summary>
        private static readonly CategoryAccessor _categoryAccessor = StockDataAccess<Category, CategoryAccessor>.CreateInstance();

        public override int Insert(BLToolkit.Data.DbManager db, ActivitySchedule newObj)
        {
            // Inserts the row through the identity insert and then accepts changes on the object,
            // so it is not treated as modified afterwards; the count is always reported as 1.
            this.InsertIndentity(db, newObj);
            newObj.AcceptChanges();
            return 1;
        }

        public override List<ActivitySchedule> SelectAll(BLToolkit.Data.DbManager db)
        {
            // Two left joins, built with SelectMany plus DefaultIfEmpty: a schedule with no
            // matching activity or place is still returned, with null for that part.
            var activities = db.GetTable<Activity>();
            var places = db.GetTable<Place>();

            return
                db.GetTable<ActivitySchedule>()
                    .SelectMany(
                        schedule =>
                            activities.Where(_ => (int?)_.Id == schedule.Activity.Id).DefaultIfEmpty(),
                        (schedule, activity) => new { schedule, activity })
                    .SelectMany(_ => places.Where(place => (int?)place.Id == _.schedule.Place.Id).DefaultIfEmpty(),
                        (_, place) =>
                            ActivitySchedule.CreateInstance(_.schedule, _.activity, place)).ToList();
        }

        public IEnumerable<ActivitySchedule> SelectWithUpload(IDataContext db,
            IQueryable<ActivitySchedule> schedules = null)
        {
            // With no query passed in, every schedule in the table is used.
            if (schedules == null)
            {
                schedules = db.GetTable<ActivitySchedule>();
            }

            // Reading the Activity and Place associations inside the projection attaches them to
            // each schedule; the result stays an unexecuted query until the caller enumerates it.
            return schedules.Select(schedule => ActivitySchedule.CreateInstance(schedule, schedule.Activity, schedule.Place));
        }

        public override ActivitySchedule SelectByKey(BLToolkit.Data.DbManager db, int id)
        {
            // Returns the first match or null when no row has this id.
            var list = this.SelectByKeys(db, id);
            return list.Count > 0 ? list[0] : null;
        }

        public List<ActivitySchedule> SelectByKeys(params int[] ids)
        {
            return this.Exec(SelectByKeys, ids);
        }

        public List<ActivitySchedule> SelectByKeysAlternate(IEnumerable<int> ids)
        {
            return this.Exec(SelectByKeysAlternate, ids);
        }

        public List<ActivitySchedule> SelectByKeysAlternate(BLToolkit.Data.DbManager db, IEnumerable<int> ids)
        {
            // A query that has not run yet; the three ToList calls below each run a separate query
            // over the same id filter.
            var schedules = from _ in CreateTable(db)
                            where ids.Contains(_.Id)
                            select _;

            var places = (from _ in schedules select _.Place).ToList();
            var activities = (from _ in schedules select _.Activity).ToList();
            var categories = _categoryAccessor.SelectAll(db);
            var list = schedules.ToList();

            // Links the loaded lists through the relations declared in the mapping schema, so each
            // schedule gets its Place, Activity and Category objects from these lists.
            RelationsHelper.MapResultSets(db.MappingSchema,
                new object[]
                {
                    typeof(ActivitySchedule), list,
                    typeof(Place), places,
                    typeof(Activity), activities,
                    typeof(Category), categories,
                });

            return list;
        }

        public List<ActivitySchedule> GetActivitySchedules(CashDesk cashDesk, DateTime startTime, DateTime endTime,
            Category goodCategory = null, PayMean payMean = null)
        {
            return this.Exec(GetActivitySchedules, cashDesk, startTime, endTime, goodCategory, payMean);
        }

        public List<ActivitySchedule> GetActivitySchedules(BLToolkit.Data.DbManager db,
            CashDesk cashDesk, DateTime startTime, DateTime endTime,
            Category goodCategory = null,
            PayMean payMean = null)
        {
            // Collects distinct category ids from the cash desk's active account stocks, narrowed
            // to goodCategory when one is given.
            var categoryIdList =
                cashDesk
                    .AccountStocks
                    .OfType<AccountStock>()
                    .Where(a => a.IsActive && (goodCategory == null || a.StockCategory.Id == goodCategory.Id))
                    .Select(a => a.StockCategory.Id)
                    .Distinct()
                    .ToArray();
            // With a pay mean, only goods that have a tariff for that pay right and do not deny
            // booking are kept; duplicate ids here do not matter, because the list is only used
            // with Contains.
            if (payMean != null)
            {
                categoryIdList =
                    db.GetTable<BaseTariff>().Where(
                        _ => categoryIdList.Contains(_.Good.Id) && _.PayRight.Id == payMean.Id &&
                             _.PayByBooking != Model.Tariffs.BookingPayMethod.DenyBooking)
                        .Select(_ => _.Good.Id)
                        .ToArray();
            }
            // The overlap test includes both ends: for a query from 10:00 to 12:00, a schedule
            // running from 12:00 to 13:00 is still returned.
            return
                this.SelectWithUpload(
                    db.GetTable<ActivitySchedule>().Where(
                        _ => _.@From <= endTime && startTime <= _.To && categoryIdList.Contains(_.Activity.Good.Id)))
                    .ToList();
        }

        public List<PlaceInfo> GetBookedPlacesAmount(List<ActivitySchedule> schedules, DateTime? filterDateTime = null,
            Place selectedPlace = null)
        {
            return this.Exec(GetBookedPlacesAmount, schedules, filterDateTime, selectedPlace);
        }

        public List<PlaceInfo> GetBookedPlacesAmount(BLToolkit.Data.DbManager db, List<ActivitySchedule> schedules,
            DateTime? filterDateTime = null, Place selectedPlace = null)
        {
            // An empty or null input gives null, not an empty list.
            if (schedules == null || schedules.Count == 0)
                return null;

            var schedIds = schedules.Select(s => s.Id).ToArray();
            var bookedCounts = PlaceInfosQuery(db, filterDateTime, selectedPlace, schedIds);

            var placeInfos = bookedCounts.ToList();

            // PlaceInfosQuery returns rows only for schedules that have bookings. For schedIds [5,
            // 7, 9] with bookings on 5 and 9, schedule 7 is added below with its reserve quantity
            // and zero booked places.
            if (bookedCounts.Count < schedIds.Length)
            {

                var other = schedules.GroupJoin(placeInfos, a => a.Id, pi => pi.ActivityScheduleId,
                        (a, pilj) => new { a, pilj })
                    .SelectMany(a => a.pilj.DefaultIfEmpty(), (a, pi) => new { a, pi = pi })
                    .Where(a => a.pi == null)
                    .Select(a => new PlaceInfo(a.a.a.Id, a.a.a.ReserveQuantity, 0));
                placeInfos.AddRange(other);
            }
            return placeInfos.ToList();
        }

        public decimal GetBookedAndReservedCount(BLToolkit.Data.DbManager db, DateTime? filterDateTime, bool withReserved, Place selectedPlace, params int[] schedIds)
        {
            var placeInfos = PlaceInfosQuery(db, filterDateTime, selectedPlace, schedIds);
            // Sums either the combined booked and reserved figure or the booked places alone; with
            // no rows, the sum is 0.
            return withReserved ? placeInfos.Sum(a => a.BookedAndReservedPlaces) : placeInfos.Sum(a => a.BookedPlaces);
        }

        public decimal GetBookedAndReservedCount(DateTime? filterDateTime, bool withReserved, Place selectedPlace,
            params int[] schedIds)
        {
            return this.Exec(GetBookedAndReservedCount, filterDateTime, withReserved, selectedPlace, schedIds);
        }

        public static IQueryable<ActivityBookingInfo> GetActivityBookingInfos(BLToolkit.Data.DbManager db,
            DateTime? filterDateTime, params int[] schedIds)
        {
            // Passes no place filter and drops rows that carry no booking; the query is returned
            // without being run.
            return BookingInfoDtosQuery(db, filterDateTime, null, schedIds)
                .Where(_ => _.BookingInfo != null)
                .Select(_ => _.BookingInfo);
        }

        private static List<PlaceInfo> PlaceInfosQuery(BLToolkit.Data.DbManager db, DateTime? filterDateTime,
            Place selectedPlace, int[] schedIds)
        {
            // Выборка кол-ва забронированных мест
            var bookedCounts = BookingInfoDtosQuery(db, filterDateTime, selectedPlace, schedIds)
                .GroupBy(sg => sg.BaseSchedule.Id)
                .Select(pack => new { BaseScheduleId = pack.Key, BookedPlaces = pack.Sum(p => p.BookingInfo.Quantity) })
                .Join(db.GetTable<ActivitySchedule>().Where(r => schedIds.Contains(r.Id)),
                    b => b.BaseScheduleId,
                    r => r.Id,
                    (b, r) => new PlaceInfo
                    {
                        ActivityScheduleId = r.Id,
                        ReserveQuantity = r.ReserveQuantity,
                        BookedPlaces = b.BookedPlaces
                    });
            return bookedCounts.ToList();
        }

        /// <summary>
        /// Расписания данного расписания, которые пересекаются по времени.
        /// </summary>
        /// <returns>Список расписаний (с учетом данного).</returns>
        public List<ActivitySchedule> GetActivitySchedulesIntersects(int placeId, DateTime timeFrom, DateTime timeTo)
        {
            return this.Exec(GetActivitySchedulesIntersects, placeId, timeFrom, timeTo);
        }

        /// <summary>
        /// Расписания данного расписания, которые пересекаются по времени.
        /// </summary>
        /// <returns>Список расписаний (с учетом данного).</returns>
        public List<ActivitySchedule> GetActivitySchedulesIntersects(BLToolkit.Data.DbManager db, int placeId, DateTime date1Start, DateTime date1End)
        {
            // Узнать, разрешены ли пересекающиеся расписания
            var place = db.GetTable<Place>().FirstOrDefault(_ => _.Id == placeId);
            // A place id that is not found counts as not allowing intersections.
            bool allowIntersects = place != null && place.AllowIntersectSchedules;

            // When the place allows intersecting schedules, the first filter is false for every
            // row, so the list is empty. Otherwise the overlap test is strict at both ends: for a
            // request from 11:00 to 13:00, a schedule from 10:00 to 12:00 matches, but one ending
            // at 11:00 does not.
            return db.GetTable<ActivitySchedule>()
                .Where(_ => !allowIntersects && _.Place.Id == placeId)
                .Where(_ => _.To > date1Start && _.From < date1End)
                .ToList();
        }

        /// <summary>
        /// The row shape that PlaceInfosQuery groups by BaseSchedule and that
        /// GetActivityBookingInfos filters on BookingInfo.
        /// </summary>
        private class BookingInfoDto
        {
            public ActivitySchedule BaseSchedule { get; set; }
            public ActivitySchedule IntersectSchedule { get; set; }
            public ActivityBookingInfo BookingInfo { get; set; }
        }

        public static System.Linq.Expressions.Expression<Func<ActivityBookingInfo, bool>> GetStatusPredicate()
        {
            // && binds tighter than ||, so a booking counts when it is neither Deleted nor
            // PreBooked, or when it is PreBooked and its PreBookedTill has not passed the
            // database's current timestamp.
            return
                bookInfo =>
                    bookInfo.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.Deleted && bookInfo.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.PreBooked ||
                    (bookInfo.BookingStatus == Belvinix.Common.ActivityBookingInfoStatus.PreBooked && bookInfo.PreBookedTill >= Sql.CurrentTimestamp);
        }

        public static System.Linq.Expressions.Expression<Func<ActivityBookingInfo, bool>> GetComplexStatusPredicate(int? selectedPlaceId)
        {
            // Applies the same status rule as GetStatusPredicate: a pre-booking whose hold time
            // has expired is excluded.
            return
                bookInfo =>
                    bookInfo.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.Deleted &&
                    bookInfo.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.PreBooked ||
                    (bookInfo.BookingStatus == Belvinix.Common.ActivityBookingInfoStatus.PreBooked && bookInfo.PreBookedTill >= Sql.CurrentTimestamp);
        }
    }
}
