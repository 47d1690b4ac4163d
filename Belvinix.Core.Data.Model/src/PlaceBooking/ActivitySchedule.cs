using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Расписание активностей, активности могут быть как последовательными, так и параллельными.
    /// </summary>
    [MapField("ActivityScheduleId", "Id")]
    [MapField("ActivityId", "Activity.Id")]
    [MapField("PlaceId", "Place.Id")]
    [MapField("DateFrom", "From")]
    [MapField("DateTo", "To")]
    [MapField("LuftMinutesAfterEnd", "LuftMinutes")]
    [Identity(FieldName = "Id")]
    [TableName("ActivitySchedule")]
    public abstract class ActivitySchedule : Stock, IDateInterval
    {
        /// <summary>
        /// Activity, на которое распространяется расписание
        /// </summary>
        [Association(ThisKey = "Activity.Id", OtherKey = "Id", CanBeNull = false)]
        public Activity Activity { get; set; }

        /// <summary>
        /// Place, на которое распространяется расписание
        /// </summary>
        [Relation]
        [InstanceType(typeof(InstancedEditableValue<Place>))]
        [Association(ThisKey = "Place.Id", OtherKey = "Id", CanBeNull = false)]
        public abstract Place Place { get; set; }

        /// <summary>
        /// Mapped from the DateFrom column.
        /// </summary>
        public abstract DateTime From { get; set; }

        /// <summary>
        /// Mapped from DateTo; null means the schedule has no end.
        /// </summary>
        public abstract DateTime? To { get; set; }

        /// <summary>
        /// Разрывы, в течение которых активность недоступна
        /// </summary>
        [Parameter(15)]
        public abstract int LuftMinutes { get; set; }

        /// <summary>
        /// Следуюшие расписания, допустимые в бронировании подряд текущего расписания
        /// </summary>
        public abstract int? NextActivityScheduleId { get; set; }

        /// <summary>
        /// Может ли расписание иметь отдельный от остальных бронирования(денормализовано разбиение по дате расписания)
        /// </summary>
        [Parameter(false)]
        public abstract bool IsAllowSplit { get; set; }

        /// <summary>
        /// Denormalized quantity from activity (Schedule.Place.PlaceMasterLayer.Reserve.Quantity)
        /// </summary>
        public abstract int ReserveQuantity { get; set; }

        /// <summary>
        /// Denormalized IsLastForBooking from Place (Schedule.Place.IsLastForBooking)
        ///  защищает ситуацию, когда пользователя бронируют последовательно места 
        /// </summary>
        [Parameter(true)]
        public abstract bool IsLastForBooking { get; set; }

        /// <summary>
        /// Создает новый экземпляр
        /// </summary>
        /// <param name="init">Функция инициализатор</param>
        /// <returns>Новый экземпляр</returns>
        public static ActivitySchedule CreateInstance(Action<ActivitySchedule> init = null)
        {
            var result = Stock.CreateInstance<ActivitySchedule>();
            if (init != null)
            {
                init(result);
            }

            return result;
        }

        /// <summary>
        /// Создает объект инициализированный переданными значениями
        /// </summary>
        /// <param name="schedule">Объект для изменения</param>
        /// <param name="place">Place</param>
        /// <param name="activity">Activity</param>
        /// <returns>Объект</returns>
        public static ActivitySchedule CreateInstance(ActivitySchedule schedule, Activity activity, Place place)
        {
            if (schedule == null)
            {
                schedule = CreateInstance();
            }

            return Init(schedule, place, activity, false);
        }

        /// <summary>
        /// Идентификатор Activity, на которое распространяется расписание
        /// </summary>
        [MapIgnore]
        public int ActivityId
        {
            get
            {
                if (Activity != null)
                {
                    return Activity.Id;
                }
                return 0;
            }
        }

        /// <summary>
        /// Идентификатор Place, на которое распространяется расписание
        /// </summary>
        [MapIgnore]
        public int PlaceId
        {
            get
            {
                if (Place != null)
                {
                    return Place.Id;
                }
                return 0;
            }
        }

        /// <summary>
        /// Конец активности или, если отсутствует, то максимальное время изменений
        /// </summary>
        [MapIgnore]
        public DateTime SafeTo
        {
            get
            {
                // A null To is treated as the farthest allowed date so comparisons still work.
                return To != null ? To.Value : DateTimeExtensions.MaxValue;
            }
        }

        [MapIgnore]
        public DateTime LuftedFrom
        {
            get
            {
                // DateTime.MinValue is left as is, because subtracting minutes from it would
                // throw.
                if (!this.From.Equals(DateTime.MinValue))
                {
                    // The start moves earlier by the gap: From 10:00 with 15 minutes gives 09:45.
                    return From.AddMinutes(-LuftMinutes);
                }

                return From;
            }
        }

        [MapIgnore]
        public DateTime LuftedSafeTo
        {
            get
            {
                var safeTo = SafeTo;
                // An open end stays at the maximum, because adding minutes to it could overflow.
                if (safeTo != DateTimeExtensions.MaxValue)
                {
                    return safeTo.AddMinutes(LuftMinutes);
                }

                return safeTo;
            }
        }

        /// <summary>
        /// Пересекаются ли расписания, включая границы, если установлен соответствующий флаг
        /// </summary>
        /// <param name="intervalToCompare">Интервал для сравнения</param>
        /// <param name="includeEdges">Включая границы</param>
        /// <returns>Пересекаются ли интервалы</returns>
        public bool IsIntersects(IDateInterval intervalToCompare, bool includeEdges = false)
        {
            Contract.Requires<ArgumentNullException>(intervalToCompare != null, "intervalToCompare");

            var start1 = From;
            var end1 = SafeTo;
            var start2 = intervalToCompare.From;
            // An open-ended interval on the other side runs to DateTime.MaxValue.
            var end2 = intervalToCompare.To ?? DateTime.MaxValue;

            if (!includeEdges)
            {
                // Strict comparison: intervals that only touch, one ending at 12:00 and the other
                // starting at 12:00, do not intersect.
                return (end2 > start1) && (start2 < end1);
            }

            return (end2 >= start1) && (start2 <= end1);
        }

        /// <summary>
        /// Продолжительность расписания 
        /// </summary>
        [MapIgnore]
        public System.TimeSpan Duration
        {
            get
            {
                System.DateTime to = (this.To.HasValue ? this.To.GetValueOrDefault() : Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.MaxValue);
                // For an open-ended schedule this is the span up to the maximum date.
                return to - this.From;
            }
        }

        public static ActivitySchedule Init(
            ActivitySchedule schedule,
            Place place,
            Activity activity,
            bool isStrictCheck)
        {
            Contract.Requires<ArgumentNullException>(schedule != null, "schedule");
            // Without the strict check, null place and activity are accepted and assigned as they
            // are.
            if (isStrictCheck)
            {
                Contract.Requires<ArgumentNullException>(place != null, "place");
                Contract.Requires<ArgumentNullException>(activity != null, "activity");
            }

            schedule.Place = place;
            schedule.Activity = activity;

            return schedule;
        }

        /// <summary>
        /// Возвращает имя сущности для Аудита
        /// </summary>
        /// <returns>имя</returns>
        public override string GetAuditEntityName()
        {
            if (Activity == null)
            {
                return string.Empty;
            }

            return string.Format(Properties.Resources.ActivitySchedule_GetAuditEntityNameFormat, Activity.GetAuditEntityName());
        }

        /// <summary>
        /// other must not be null; schedules match on activity, place and both bounds, with ids 0
        /// for missing links.
        /// </summary>
        public bool Compare(ActivitySchedule other)
        {
            return other.ActivityId == this.ActivityId &&
                other.PlaceId == this.PlaceId &&
                other.From.Equals(this.From) &&
                other.To.Equals(this.To);
        }
        
        public override string ToString()
        {
            return string.Format("#{0}, ActivityId : {1}, PlaceId : {2}, From : {3}, To : {4}", this.Id, this.ActivityId, this.PlaceId, this.From, this.SafeTo);
        }
    }
}
