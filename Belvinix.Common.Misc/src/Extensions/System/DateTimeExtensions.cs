/*
 * Extension methods and static helpers for DateTime: cutting values to a tick interval, stepping
 * to a weekday, readable formatting, and period bounds. Now reads the clock through a static
 * ITimeService shared by the whole process. SetDbTimeService swaps in a database-backed clock that
 * falls back to the local clock when it throws, and SetLocalTimeService switches back.
 */
using System;
using System.Threading;

namespace Belvinix.Common.Misc.Extensions.System
{
    /// <summary>
    /// Расширения для даты
    /// </summary>
    public static class DateTimeExtensions
    {
        private static ITimeService _timeService = new LocalTimeService();

        public static ITimeService TimeService
        {
            get { return _timeService; }
            set { _timeService = value; }
        }

        /// <summary>
        /// Обрезать дату с заданной точностью
        /// </summary>        
        public static DateTime Truncate(this DateTime date, long resolution = TimeSpan.TicksPerSecond) { return new DateTime(date.Ticks - (date.Ticks % resolution), date.Kind); }

        /// <summary>
        /// Обрезать дату до минут
        /// </summary>        
        public static DateTime TruncateMinutes(this DateTime date, long resolution = TimeSpan.TicksPerSecond) { return date.Truncate(TimeSpan.TicksPerMinute); }

        /// <summary>
        /// Subtracts the remainder of Ticks modulo the interval; AddTicks keeps Kind. Example:
        /// 10:07 with a 5-minute interval gives 10:05. A zero interval throws
        /// DivideByZeroException.
        /// </summary>
        public static DateTime Floor(this DateTime dateTime, TimeSpan interval) { return dateTime.AddTicks(-(dateTime.Ticks % interval.Ticks)); }
        /// <summary>
        /// The outer modulo leaves exact multiples unchanged, since a zero remainder gives interval
        /// % interval = 0. Example: 10:07 with 5 minutes has a 2-minute remainder, so (5 − 2) % 5 =
        /// 3 minutes are added, giving 10:10.
        /// </summary>
        public static DateTime Ceiling(this DateTime dateTime, TimeSpan interval) { return dateTime.AddTicks((interval.Ticks - (dateTime.Ticks % interval.Ticks)) % interval.Ticks); }
        public static DateTime Round(this DateTime dateTime, TimeSpan interval)
        {
            // Half the interval, rounded up for odd tick counts.
            long halfIntervalTicks = ((interval.Ticks + 1) >> 1);
            // Shifts by half an interval, then removes the remainder, so exact midpoints round up.
            // Example with 5 minutes: 10:07 gives 2.5 − 4.5 = −2 minutes, so 10:05; 10:08 gives
            // +2, so 10:10.
            return dateTime.AddTicks(halfIntervalTicks - ((dateTime.Ticks + halfIntervalTicks) % interval.Ticks));
        }

        public static DateTime Next(this DateTime date, DayOfWeek day)
        {
            var delta = GetNextDelta(date, day);
            return date.AddDays(delta);
        }

        /// <summary>
        /// Returns 1 to 7 days ahead; the same weekday yields 7, not 0. Example: from Wednesday (3)
        /// to Monday (1), −2 becomes 5.
        /// </summary>
        private static int GetNextDelta(DateTime date, DayOfWeek day)
        {
            var dateDay = date.DayOfWeek;
            var delta = (int)day - (int)dateDay;
            if (delta <= 0)
                delta = 7 + delta;
            return delta;
        }

        /// <summary>
        /// Ближайшая дата для текущей, которая выпадает на заданный день
        /// </summary>
        public static DateTime Near(this DateTime date, DayOfWeek day)
        {
            // A date already on the requested weekday is returned as is.
            var dateDay = date.DayOfWeek;
            if (day == dateDay)
                return date;

            var nextDelta = GetNextDelta(date, day);
            var prevDelta = GetPrteviousDelta(date, day);
            // The two deltas always differ by 7, so they can never tie. The earlier date is chosen
            // when the next one is 4 or more days away. Example: from Wednesday to Sunday, next is
            // 4 and previous is −3, so it goes back 3 days.
            if (-prevDelta <= nextDelta)
                return date.AddDays(prevDelta);
            return date.AddDays(nextDelta);
        }

        /// <summary>
        /// Первый день недели текущей культуры
        /// </summary>
        public static DayOfWeek WeekBegin
        {
            get
            {
                // Read from the calling thread's culture, so the result can differ between
                // threads.
                return Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            }
        }


        public static DateTime Previous(this DateTime date, DayOfWeek day)
        {
            var delta = GetPrteviousDelta(date, day);
            return date.AddDays(delta);
        }

        /// <summary>
        /// Returns −7 to −1; the same weekday yields −7. Example: from Wednesday to Friday, 2
        /// becomes −5.
        /// </summary>
        private static int GetPrteviousDelta(DateTime date, DayOfWeek day)
        {
            var dateDay = date.DayOfWeek;
            var delta = (int)day - (int)dateDay;
            if (delta < 0)
                delta = 7 + delta;
            delta = -7 + delta;
            return delta;
        }

        /// <summary>
        /// Максимальное значение даты, которое поддерживается СУБД
        /// </summary>
        public static readonly DateTime MaxValue = new DateTime(2100, 1, 1);

        /// <summary>
        /// Минимальное значение даты, которое поддерживается СУБД
        /// </summary>
        public static readonly DateTime MinValue = new DateTime(1900, 1, 1);

        public static void SetDbTimeService()
        {
            _timeService = new SafeDbTimeService();
        }
        public static void SetLocalTimeService()
        {
            _timeService = new LocalTimeService();
        }

        /// <summary>
        /// Any exception from the database clock is swallowed, and the local clock is read instead,
        /// so Now does not surface the database failure.
        /// </summary>
        class SafeDbTimeService : DbTimeService
        {
            private static readonly ITimeService _lts = new LocalTimeService();

            public override DateTime GetTime()
            {
                try
                {
                    return base.GetTime();
                }
                catch
                {
                    return _lts.GetTime();
                }
            }
        }

        /// <summary>
        /// Текущее время службы времени
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // Goes through whichever service is currently installed; LocalNow below always
                // bypasses it.
                return TimeService.GetTime();
            }
        }

        /// <summary>
        /// Текущее локальное время
        /// </summary>
        public static DateTime LocalNow
        {
            get
            {
                return DateTime.Now;
            }
        }


        /// <summary>
        /// Вывести дату для человека. Сегодня возвратит время, в этом году - формат текущего года, иначе - формат другого года
        /// </summary>
        public static string ToFriendlyTimeString(this DateTime time, DateTime? baseDate = null)
        {
            // The default base is the machine clock, not the service-backed Now.
            var currentDate = (baseDate ?? DateTime.Now).Date;
            if (time.Date == currentDate)
            {
                // A time of exactly midnight on the base day is shown as a date instead of 00:00.
                if (time.TimeOfDay.TotalMinutes > 0)
                    return time.ToShortTimeString();
                return time.ToShortDateString();
            }
            if (time.Year == currentDate.Year)
            {
                return time.ToString(CommonResources.DateTimeExtensions_ToFriendlyTimeString_ThisYear);
            }
            return time.ToString(CommonResources.DateTimeExtensions_ToFriendlyTimeString_AnotherYear);
        }

        /// <summary>
        /// Конвертнуть в локальное время
        /// </summary>
        public static DateTime ToLocal(this DateTime time)
        {
            // Only relabels the components as Local without any time-zone conversion, and drops
            // milliseconds and sub-second ticks.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Local);
        }

        /// <summary>
        /// Вычисление начальной даты периода
        /// </summary>
        /// <param name="inDateTime"></param>
        /// <param name="inPeriod"></param>
        /// <returns></returns>
        public static DateTime MobileMonitoringGetDateFrom(DateTime inDateTime, PeriodType inPeriod)
        {
            var iOffset = 0;
            var dtmInDateTime = inDateTime.Date;

            // Period types other than Month and Week keep the date unchanged.
            switch (inPeriod)
            {
                case PeriodType.Month:
                    iOffset = (inDateTime.Day - 1) * -1;
                    dtmInDateTime = dtmInDateTime.AddDays(iOffset);
                    break;
                case PeriodType.Week:
                    // Weeks start on Monday: Sunday steps back 6 days, and other days step back
                    // DayOfWeek − 1. Example: Thursday (4) steps back 3 days.
                    iOffset = (inDateTime.DayOfWeek == DayOfWeek.Sunday) ? -6 : (((int)inDateTime.DayOfWeek - 1) * -1);
                    dtmInDateTime = dtmInDateTime.AddDays(iOffset);
                    break;
            }

            // The result is midnight with Kind Unspecified, whatever the input's Kind.
            return new DateTime(dtmInDateTime.Year, dtmInDateTime.Month, dtmInDateTime.Day);
        }

        /// <summary>
        /// Вычисление конечной даты периода
        /// </summary>
        /// <param name="inDateTime"></param>
        /// <param name="inPeriod"></param>
        /// <returns></returns>
        public static DateTime MobileMonitoringGetDateTo(DateTime inDateTime, PeriodType inPeriod)
        {
            // Ignores the period and returns the next midnight, an exclusive end for the input's
            // day.
            var dt = inDateTime.Date.AddDays(1);
            return new DateTime(dt.Year, dt.Month, dt.Day);
        }

    }
}
