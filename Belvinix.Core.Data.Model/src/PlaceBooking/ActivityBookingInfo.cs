/*
 * Records the booking of one schedule slot for one place. It holds a status that starts as Free,
 * an optional PreBookedTill expiry and an optional reserve. Description builds readable text from
 * the schedule's activity category name, the schedule bounds and the place name, and ToString
 * returns that text. CreateInstance only fills schedule and place into an instance the caller
 * supplies. IsActive decides from PreBookedTill whether the pre-booking still holds at a given
 * time.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Информация о бронировании активности для места
    /// </summary>
    [MapField("ActivityBookingInfoId", "Id")]
    [MapField("ActivityScheduleId", "ActivitySchedule.Id")]
    [MapField("PlaceId", "Place.Id")]
    [MapField("PlaceReserveId", "PlaceReserve.Id")]
    [MapField("PreBookedTill", "PreBookedTill")]
    [Identity(FieldName = "Id")]
    [TableName("ActivityBookingInfo")]
    public abstract class ActivityBookingInfo : Stock
    {
        /// <summary>
        /// Шаблон расписания в базе данных
        /// </summary>
        [Relation]
        [Association(ThisKey = "ActivitySchedule.Id", OtherKey = "Id", CanBeNull = false)]
        public abstract ActivitySchedule ActivitySchedule { get; set; }

        /// <summary>
        /// Место, к которому привязано расписание
        /// </summary>
        [Relation]
        [Association(OtherKey = "Id", ThisKey = "Place.Id", CanBeNull = false)]
        public abstract Place Place { get; set; }

        public abstract decimal Quantity { get; set; }

        /// <summary>
        /// Статус бронирования
        /// </summary>
        [Parameter(ActivityBookingInfoStatus.Free)]
        public abstract ActivityBookingInfoStatus BookingStatus { get; set; }

        /// <summary>
        /// до какого времени действительна бронь места
        /// </summary>
        public abstract DateTime? PreBookedTill { get; set; }

        /// <summary>
        /// Доп информация о статусе
        /// </summary>
        public abstract PlaceReserve PlaceReserve { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        [MapIgnore]
        public string Description
        {
            get
            {
                // A missing activity or category yields an empty name. ActivitySchedule and Place
                // are dereferenced without checks, so both must be assigned before Description or
                // ToString is read.
                var activityName = this.ActivitySchedule.Activity != null &&
                                   this.ActivitySchedule.Activity.Good != null
                                       ? this.ActivitySchedule.Activity.Good.Name
                                       : string.Empty;
                // The arguments fill the resource format in this order: name, From, To, place
                // name. When To is null, string.Format renders it as an empty string.
                return string.Format(
                    Properties.Resources.ActivityBookingInfo_ToStringFormat,
                    activityName,
                    this.ActivitySchedule.From,
                    this.ActivitySchedule.To,
                    this.Place.Name);               
            }
        }

        /// <summary>
        /// Метод ToString
        /// </summary>
        /// <returns>строчное представление объекта</returns>
        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Создает объект
        /// </summary>
        /// <param name="abi">Объект</param>
        /// <param name="schedule">Расписание</param>
        /// <param name="place">Место</param>
        /// <returns>Созданный объект</returns>
        public static ActivityBookingInfo CreateInstance(ActivityBookingInfo abi, ActivitySchedule schedule, Place place)
        {
            // A null instance gives back null. This method never allocates and only assigns onto
            // the object passed in.
            if (abi == null)
            {
                return null;
            }

            // Schedule and place are stored as given, even when they are null.
            abi.ActivitySchedule = schedule;
            abi.Place = place;
            return abi;
        }

        /// <summary>
        /// Активно ли
        /// </summary>
        /// <param name="time">время</param>
        /// <returns>активно или нет</returns>
        public bool IsActive(DateTime time)
        {
            // With no expiry set, the booking counts as active at any time.
            if (!this.PreBookedTill.HasValue)
            {
                return true;
            }

            // Both values go through the same Truncate by TicksPerSecond before comparing, and
            // equality counts as active. For example, PreBookedTill 12:00:00 checked at 12:00:00
            // returns true.
            return this.PreBookedTill.Value.Truncate(TimeSpan.TicksPerSecond) >= time.Truncate(TimeSpan.TicksPerSecond);
        }
    }
}
