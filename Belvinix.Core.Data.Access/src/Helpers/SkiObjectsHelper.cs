/*
 * Holds static lookups: the lowest-Id currency and bonus type, each loaded once and cached, and a
 * cached calendar reloaded when a requested date falls outside it. Day types are resolved through
 * that calendar, with a direct calendar read for other dates. Extensions find an account's money
 * or bonus stock by these cached categories. SaNull returns the trash super account, creating it
 * on first use.
 */
using System;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Core.Data.Access.Helpers
{
    /// <summary>
    /// Класс предоставляет доступ в статическом режиме к основным сущностям данных
    /// </summary>
    public static class SkiObjectsHelper
    {
        /// <summary>
        /// Ссылка на экземпляр класса Валюта
        /// </summary>
        private static Currency _currency;
        /// <summary>
        /// Cached like _currency on first read; only _calendar is cleared here, by ResetCalendar.
        /// </summary>
        private static BonusType _bonus;
        /// <summary>
        /// Calendar last loaded by GetCalendarForDate, shared by all callers until a date outside
        /// it is asked for or ResetCalendar runs.
        /// </summary>
        private static Calendar _calendar;

        public static readonly string UniqueInventoryIndexName = "IX_Unique_Code";

        public static Currency Currency
        {
            get
            {
                // The first read loads every currency and keeps the lowest Id. With no currency
                // the result is null, and the query runs again on the next read.
                return _currency ??
                       (_currency = CurrencyAccessor.CreateInstance().SelectAll().OrderBy(a => a.Id).FirstOrDefault());
            }
        }

        public static BonusType Bonus
        {
            get
            {
                return _bonus ??
                       (_bonus = BonusTypeAccessor.CreateInstance().SelectAll().OrderBy(a => a.Id).FirstOrDefault());
            }
        }

        /// <summary>
        /// WARNING: Not advice to use this function, because of calling DataAccessLayer to fetch data
        /// </summary>
        public static Belvinix.Core.Data.Model.ScheduleObjects.DayType DayType
        {
            get { return DayTypeByDate(DateTimeExtensions.Now); }
        }

        public static Belvinix.Core.Data.Model.ScheduleObjects.DayType DayTypeByDate(DateTime now)
        {
            // This loads or keeps today's calendar rather than the calendar for now, so the cache
            // stays on the current date.
            Calendar calendar = Calendar;
            Belvinix.Core.Data.Model.ScheduleObjects.DayType type = null;
            if (calendar != null)
            {
                type = calendar.GetDayType(now);
            }
            // For another date missing from today's calendar, a calendar for that date is read
            // without touching the cache; e.g. a date next year is looked up directly on each
            // call.
            if (type == null && now.Date != DateTimeExtensions.Now.Date)
            {
                Calendar calmm = CalendarAccessor.CreateInstance().Select(now);
                if (calmm != null)
                {
                    type = calmm.GetDayType(now);
                }
            }
            return type;
        }

        /// <summary>
        /// Возвращает Календарь со списком Типов дней
        /// </summary>
        public static Calendar Calendar
        {
            get { return GetCalendarForDate(DateTimeExtensions.Now.Date); }
        }

        /// <summary>
        /// Получить календарь для даты
        /// </summary>
        public static Calendar GetCalendarForDate(DateTime calendar)
        {
            // Reloads when nothing is cached or when the date lies outside the cached calendar.
            if (_calendar == null || !_calendar.ContainsDateTime(calendar))
            {
                _calendar = CalendarAccessor.CreateInstance().Select(calendar);
            }
            if (_calendar == null)
            {
                // With no calendar covering the date, SelectFirst is used; if that calendar does
                // not contain the date, every later call queries again.
                _calendar = CalendarAccessor.CreateInstance().SelectFirst();
            }
            return _calendar;
        }

        /// <summary>
        /// Сбросить закэшированный календарь
        /// </summary>
        public static void ResetCalendar()
        {
            _calendar = null;
        }

        public static SuperAccount SaNull
        {
            get
            {
                // Reads the trash super account. When it is missing, one of type Trash is inserted
                // and read again through this same property, so the returned object comes from the
                // select.
                var _accessor = SuperAccountAccessor.CreateInstance();

                SuperAccount untdSa = _accessor.SelectNullSa();
                if (untdSa == null)
                {
                    untdSa = SuperAccount.CreateInstance();
                    untdSa.Type = Common.SuperAccountType.Trash;
                    untdSa.Name = "Списанное оборудование";
                    _accessor.Insert(untdSa);
                    return SaNull;
                }
                return untdSa;
            }
        }

        public static T FindByCategory<T>(ParentStockBase parent, Category category) where T : AccountStock
        {
            return AccountStockHelper.FindAccountStockWithPrimaryProperty<T>(parent, category, null);
        }

        /// <summary>
        /// Bonus and Money stocks are located by the cached bonus type and currency, so only stocks
        /// of those lowest-Id categories match.
        /// </summary>
        public static Bonus FindBonus(this ParentStockBase parent)
        {
            return FindByCategory<Bonus>(parent, Bonus);
        }

        public static Money FindMoney(this ParentStockBase parent)
        {
            return FindByCategory<Money>(parent, Currency);
        }

        public static Belvinix.Core.Data.Model.ScheduleObjects.DayType GetDayType(Calendar calendar, DateTime operationTime)
        {
            Belvinix.Core.Data.Model.ScheduleObjects.DayType res = null;
            // A given calendar is used only once committed; otherwise, or when it has no type for
            // the time, the result comes from DayTypeByDate.
            if (calendar != null && calendar.IsCommitted)
            {
                res = calendar.GetDayType(operationTime);
            }
            return res ?? DayTypeByDate(operationTime);
        }
    }
}
