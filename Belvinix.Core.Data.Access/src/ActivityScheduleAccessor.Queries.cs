using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
    public abstract partial class ActivityScheduleAccessor
    {
        public List<ActivitySchedule> SelectByKeys(DbManager db, params int[] ids)
        {
            var list = SelectWithUpload(db.GetTable<ActivitySchedule>().Where(_ => ids.Contains(_.Id))).ToList();
            // услуга занятия - загруженная категория (продажа брони различает её тип)
            var categories = _categoryAccessor.SelectDictionary(db);
            Category good;
            foreach (var schedule in list)
                if (categories.TryGetValue(schedule.Activity.Good.Id, out good))
                    schedule.Activity.Good = good;
            return list;
        }

        /// <summary>
        /// Расписания запроса вместе с занятием и местом.
        /// </summary>
        public IEnumerable<ActivitySchedule> SelectWithUpload(IQueryable<ActivitySchedule> schedules)
        {
            return schedules.Select(schedule => ActivitySchedule.CreateInstance(schedule, schedule.Activity, schedule.Place));
        }

        /// <summary>
        /// Для каждого расписания из schedIds: расписания того же места, пересекающиеся с ним по времени,
        /// и их действующие бронирования (в момент filterDateTime, если он задан; на выбранном месте, если оно задано);
        /// расписание без бронирований даёт строку с пустым BookingInfo.
        /// </summary>
        private static IQueryable<BookingInfoDto> BookingInfoDtosQuery(DbManager db, DateTime? filterDateTime, Place selectedPlace, int[] schedIds)
        {
            var placeId = selectedPlace != null ? selectedPlace.Id : 0;
            var infos = db.GetTable<ActivityBookingInfo>().Where(GetStatusPredicate())
                .Where(_ => filterDateTime == null || _.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.PreBooked || _.PreBookedTill >= filterDateTime);

            return from b in db.GetTable<ActivitySchedule>().Where(_ => schedIds.Contains(_.Id))
                   join i in db.GetTable<ActivitySchedule>() on b.Place.Id equals i.Place.Id
                   where i.From < b.To && b.From < i.To
                   from bi in infos.Where(_ => _.ActivitySchedule.Id == i.Id && (placeId == 0 || _.Place.Id == placeId)).DefaultIfEmpty()
                   select new BookingInfoDto { BaseSchedule = b, IntersectSchedule = i, BookingInfo = bi };
        }
    }
}
