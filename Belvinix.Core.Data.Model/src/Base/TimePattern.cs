namespace Belvinix.Core.Data.Model.Base
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;
    using Belvinix.Common.Misc.DataAccess;
    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Common.Misc.Extensions.System;
    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.Reflection;
    using BLToolkit.TypeBuilder;
    using ALVITIA.Common.Caption;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.ScheduleObjects;
    using Belvinix.Common;
    using BLToolkit.DataAccess;

    /// <summary>
    /// Задает временные рамки проката.
    /// </summary>
    [MapField("ScheduleId", "Schedule.Id")]
    [ObjectFactory(typeof(Factory))]
    public abstract class TimePattern : EditableObject, ISetId, INamedEntity
    {
        /// <summary>
        /// Количество минут в одной минуте
        /// </summary>
        public static readonly int MinuteDuration = 1;

        /// <summary>
        /// Количество минут в одном часе
        /// </summary>
        public static readonly int HourDuration = 60 * MinuteDuration;

        /// <summary>
        /// Количество минут в одном дне
        /// </summary>
        public static readonly int DayDuration = 24 * HourDuration;

        /// <summary>
        /// Идентификатор временного паттерна.
        /// </summary>
        [MapField("TimePatternId"), PrimaryKey, NonUpdatable]
        public abstract int Id { get; set; }

        /// <summary>
        /// Наименование паттерна.
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Тип паттерна.
        /// </summary>
        [DisplayName("Тип"), TypeConverter(typeof(LocalizedEnumConverter))]
        public abstract TimePatternType Type { get; set; }

        /// <summary>
        /// Начальная дата периода действия паттерна.
        /// </summary>
        [Nullable]
        public abstract DateTime FromDate { get; set; }

        /// <summary>
        /// Конечная дата периода действия паттерна.
        /// </summary>
        [Nullable]
        public abstract DateTime ToDate { get; set; }

        /// <summary>
        /// Начальное время
        /// </summary>
        public abstract int From { get; set; }

        /// <summary>
        /// Конечное время
        /// </summary>
        public abstract int To { get; set; }

        /// <summary>
        /// Продолжительность.
        /// </summary>
        public abstract int Duration { get; set; }

        /// <summary>
        /// Количество дней, в течении которых можно активировать прокат в дальнейшем.
        /// Ссылается на <c>ActivateType</c>. Актуально для типа временного шаблона
        /// FromTime.
        /// </summary>
        [Parameter(0)]
        public abstract int DaysToActivate { get; set; }

        /// <summary>
        /// Начальное время периода в течении которого можно активировать прокат.
        /// Ссылается на <c>ActivateType</c>. Актуально для типа
        /// временного шаблона FromTime.
        /// </summary>
        [Nullable]
        public abstract DateTime CanActivateFrom { get; set; }

        /// <summary>
        /// Конечное время периода в течении которого можно активировать прокат.
        /// Ссылается на <c>ActivateType</c>. Актуально для типа
        /// временного шаблона FromTime.
        /// </summary>
        [Nullable]
        public abstract DateTime CanActivateTo { get; set; }

        /// <summary>
        /// Тип ограничения прокса начала проката. Актуально для типа
        /// временного шаблона FromTime.
        /// </summary>
        [Parameter(Common.ActivateTypes.DaysToActivate)]
        public abstract ActivateTypes ActivateType { get; set; }

        /// <summary>
        /// Тип округления границ проката
        /// </summary>
        [Parameter(RoundType.None)]
        public abstract RoundType DayRound { get; set; }

        /// <summary>
        /// Начинать прокат не позднее указанного количества минут после фиксации
        /// </summary>
        [Parameter(0)]
        public abstract int StartAfter { get; set; }

        /// <summary>
        /// Расписание
        /// </summary>
        [Relation(IsToOne = true)]
        public abstract Schedule Schedule { get; set; }

        /// <summary>
        /// Количество минут, на которое прокат начинается раньше начала интервала расписания
        /// и заканчивается позже его конца.
        /// </summary>
        [Parameter(0)]
        public abstract int AllowedBeforeOrAfter { get; set; }

        /// <summary> Следует ли учитывать время удержания карты в пределах срока разрешенного хранения карты</summary>
        /// <remarks>Для подсчета дополнительных минут проката, которые следует добавить после возвращения карты</remarks>
        public abstract bool HoldsEnabled { get; set; }

        /// <summary> Максимальное время хранения карты</summary>
        /// <remarks>
        /// Данное количество дней является начиная с первого соприкосновения карты со 
        /// считывателем для корректного подсчета времени.
        /// </remarks>
        public abstract int MaxHoldDays { get; set; }

        /// <summary> Количество возвратов карты на хранение</summary>
        public abstract int MaxHoldsNumber { get; set; }

        /// <summary>
        /// Расширенные настройки округления
        /// </summary>
        [MemberMapper(typeof(SerializationMapper))]
        public abstract OptionsEx Options { get; set; }

        /// <summary>
        /// Метод извлечения количества дней из длительности
        /// </summary>
        /// <param name="duration">Продолжительность в минутах</param>
        /// <returns>Количество дней</returns>
        public static int GetDays(int duration)
        {
            // Integer division drops the remainder, so 1500 minutes gives 1 day; a negative
            // duration truncates toward zero.
            return duration / DayDuration;
        }

        /// <summary>
        /// Метод установки количества дней в длительность
        /// </summary>
        /// <param name="duration">Длительность в минутах</param>
        /// <param name="days">Количество дней</param>
        /// <returns>Вычисленная длительность</returns>
        public static int SetDays(int duration, int days)
        {
            // Only the whole-day part is swapped out and hours and minutes stay; for example
            // SetDays(1500, 2) removes 1440 and adds 2880, giving 2940.
            int duraDays = GetDays(duration);
            duration -= duraDays * DayDuration;

            duration += days * DayDuration;
            return duration;
        }

        /// <summary>
        /// Метод извлечения количества часов из длительности
        /// </summary>
        /// <param name="duration">Длительность в минутах</param>
        /// <returns>Количество часов</returns>
        public static int GetHours(int duration)
        {
            // Days are removed first, so the result is the hour within the day; 1500 minutes gives
            // (1500 - 1440) / 60 = 1.
            return (duration - GetDays(duration) * DayDuration) / HourDuration;
        }

        /// <summary>
        /// Метод установки количества часов в длительность
        /// </summary>
        /// <param name="duration">Длительность в минутах</param>
        /// <param name="hours">Количество часов</param>
        /// <returns>Вычисленная длительность</returns>
        public static int SetHours(int duration, int hours)
        {
            // Only the hour-of-day part is replaced, so days and minutes survive; SetHours(1500,
            // 5) gives 1500 - 60 + 300 = 1740.
            int durHours = GetHours(duration);
            duration -= durHours * HourDuration;

            duration += hours * HourDuration;
            return duration;
        }

        /// <summary>
        /// Метод извлечения количества минут из длительности
        /// </summary>
        /// <param name="duration">Длительность в минутах</param>
        /// <returns>Количество минут</returns>
        public static int GetMinutes(int duration)
        {
            // This is the minute within the hour; 1500 gives (1500 % 1440) % 60 = 0, and 1505
            // gives 5.
            return (duration % DayDuration) % HourDuration;
        }

        /// <summary>
        /// Метод установки количества минут в длительность
        /// </summary>
        /// <param name="duration">Длительность в минутах</param>
        /// <param name="minutes">Количество минут</param>
        /// <returns>Вычисленная длительность</returns>
        public static int SetMinutes(int duration, int minutes)
        {
            // Only the minute part is replaced, so an input above 59 spills into the hour and day
            // parts.
            int durMinutes = GetMinutes(duration);
            duration -= durMinutes;

            duration += minutes;
            return duration;
        }

        /// <summary>
        /// Округляет дату и время до начала указанного года, основываясь на округлении
        /// </summary>
        /// <param name="res">Дата и время для округления</param>
        /// <param name="roundType">Тип округления</param>
        /// <returns>Округленная дата и время</returns>
        public static DateTime RoundYear(DateTime res, RoundType roundType)
        {
            if (roundType == RoundType.None)
            {
                return res;
            }

            // This is January 1 of the same year at midnight, because DayOfYear is 1-based.
            DateTime truncYear = res.Date.AddDays(-res.DayOfYear + 1);

            DateTime nextYear = truncYear.AddYears(1);

            // The length of the year in days is 365 or 366, so leap years round at a slightly
            // different point.
            double days = (nextYear - truncYear).TotalDays;

            // With Round, the date moves to the next year once at least half the year has passed;
            // day 183 of a 365-day year gives about 0.501, which rounds up. Up always moves
            // forward, even when the date is already January 1.
            if (roundType == RoundType.Up || roundType == RoundType.Round && (res.DayOfYear / days >= 0.5))
            {
                return nextYear;
            }

            return truncYear;
        }

        /// <summary>
        /// Округляет дату и время до начала указанного месяца, основываясь на округлении
        /// </summary>
        /// <param name="res">Дата и время для округления</param>
        /// <param name="roundType">Тип округления</param>
        /// <returns>Округленная дата и время</returns>
        public static DateTime RoundMonth(DateTime res, RoundType roundType)
        {
            if (roundType == RoundType.None)
            {
                return res;
            }

            DateTime truncMonth = res.Date.AddDays(-res.Day + 1);

            // The threshold depends on the month length; in a 30-day month, day 15 gives 0.5 and
            // rounds up.
            double days = DateTime.DaysInMonth(truncMonth.Year, truncMonth.Month);

            // Up always moves to the next month, even from the 1st at midnight.
            if (roundType == RoundType.Up || roundType == RoundType.Round && (res.Day / days >= 0.5))
            {
                return truncMonth.AddMonths(1);
            }

            return truncMonth;
        }

        /// <summary>
        /// Округляет дату и время до начала указанной недели, основываясь на округлении
        /// </summary>
        /// <param name="res">Дата и время для округления</param>
        /// <param name="roundType">Тип округления</param>
        /// <returns>Округленная дата и время</returns>
        public static DateTime RoundWeek(DateTime res, RoundType roundType)
        {
            if (roundType == RoundType.None)
            {
                return res;
            }

            // The time of day is dropped before rounding, so every branch below returns a midnight
            // value.
            res = res.Date;

            // The start of the week comes from the current thread's culture, so the same date can
            // round differently on threads with different cultures.
            DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            // The offset from the first day of the week is 0..6; adding 7 before the modulo keeps
            // it from going negative.
            int days = ((int)res.DayOfWeek - (int)firstDayOfWeek + 7) % 7;

            DateTime truncWeek = res.AddDays(-days).Date;

            // With Round, any date two or more days into the week moves to the next week; only the
            // first two days round down.
            if (roundType == RoundType.Up || roundType == RoundType.Round && (days >= 2))
            {
                return truncWeek.AddDays(7);
            }

            return truncWeek;
        }

        /// <summary>
        /// Округляет дату и время до начала нового дня, основываясь на округлении
        /// </summary>
        /// <param name="date">Дата и время для округления</param>
        /// <param name="roundType">Тип округления</param>
        /// <returns>Округленная дата и время</returns>
        public static DateTime RoundDay(DateTime date, RoundType roundType)
        {
            if (roundType == RoundType.None)
            {
                return date;
            }

            // Seconds are ignored; 12:00 gives 720, which reaches half of 1440 and rounds up.
            int duration = date.Hour * HourDuration + date.Minute;

            // Up moves to the next midnight even when the input is already at midnight.
            if (roundType == RoundType.Up || (roundType == RoundType.Round && duration >= DayDuration / 2))
            {
                return date.AddDays(1).Date;
            }

            return date.Date;
        }

        /// <summary>
        /// Рассчитать продолжительность от начала к концу.
        /// </summary>
        /// <param name="timable">Объект, проверяемый по шаблону.</param>
        /// <param name="now">Текущая дата и время.</param>
        public void SetTimePattern(ITimeable timable, DateTime now)
        {
            this.SetTimePattern(timable, true, now);
        }

        /// <summary>
        /// Рассчитать продолжительность от начала к концу.
        /// </summary>
        /// <param name="timable">Объект, проверяемый по шаблону.</param>
        /// <param name="isSell">Фиксация?</param>
        /// <param name="now">Текущая дата и время.</param>
        public void SetTimePattern(ITimeable timable, bool isSell, DateTime now)
        {
            // A pattern is applied at most once; the flag stays unset while a subclass returns
            // false, so a later call can try again.
            if (timable.IsTimePatternApplied)
            {
                return;
            }

            // isSell picks the calculation made at the time of sale; otherwise the one made on a
            // pass is used.
            bool result = isSell ? this.SetFromSell(timable, now) : this.SetFromPass(timable, now);

            timable.IsTimePatternApplied = result;
        }

        /// <summary>
        /// Производит вычисление временных рамок проката карты, отсчитываемых с момента фиксации
        /// </summary>
        /// <param name="timable">Объект</param>
        /// <param name="now">Текущая дата</param>
        /// <returns>Значения временных рамок проката были рассчитаны</returns>
        protected abstract bool SetFromSell(ITimeable timable, DateTime now);

        /// <summary>
        /// Производит вычисление временных рамок проката карты, отсчитываемых с момента первого прохода
        /// </summary>
        /// <param name="timable">Объект</param>
        /// <param name="now">Текущая дата</param>
        /// <returns>Значения временных рамок проката были рассчитаны</returns>
        protected abstract bool SetFromPass(ITimeable timable, DateTime now);

        /// <summary>
        /// Метод создания экземпляра шаблона заданного типа
        /// </summary>
        /// <typeparam name="T">Тип создаваемого экземпляра</typeparam>
        /// <returns>Созданный экземпляр заданного типа</returns>
        public static T CreateInstance<T>() where T : TimePattern
        {
            return TypeAccessor<T>.CreateInstance();
        }

        /// <summary>
        /// Представить объект в виде строки
        /// </summary>
        /// <returns>Имя + тип в скобках</returns>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, LocalizedEnumConverter.EnumToString(Type));
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        protected TimePattern()
        {
            // Both activation bounds start at the creation time, and AcceptChanges stops these
            // defaults from counting as user edits.
            DateTime now = DateTime.Now;
            this.CanActivateFrom = now;
            this.CanActivateTo = now;
            this.AcceptChanges();
        }

        /// <summary>Время проката в днях.</summary>
        [MapIgnore]
        public int DurationDays
        {
            get { return GetDays(this.Duration); }
            set { this.Duration = SetDays(this.Duration, value); }
        }

        /// <summary>Время проката в часах.</summary>
        [MapIgnore]
        public int DurationHours
        {
            get { return GetHours(this.Duration); }
            set { this.Duration = SetHours(this.Duration, value); }
        }

        /// <summary>Время проката в минутах.</summary>
        [MapIgnore]
        public int DurationMinutes
        {
            get { return GetMinutes(this.Duration); }
            set { this.Duration = SetMinutes(this.Duration, value); }
        }

        /// <summary>Время начала периода использования в часах.</summary>
        [MapIgnore]
        public int FromHours
        {
            get { return GetHours(this.From); }
            set { this.From = SetHours(this.From, value); }
        }

        /// <summary>Время начала периода использования в минутах.</summary>
        [MapIgnore]
        public int FromMinutes
        {
            get { return GetMinutes(this.From); }
            set { this.From = SetMinutes(this.From, value); }
        }

        /// <summary>Время окончания периода использования в часах.</summary>
        [MapIgnore]
        public int ToHours
        {
            get { return GetHours(this.To); }
            set { this.To = SetHours(this.To, value); }
        }

        /// <summary>Время окончания периода использования в минутах.</summary>
        [MapIgnore]
        public int ToMinutes
        {
            get { return GetMinutes(this.To); }
            set { this.To = SetMinutes(this.To, value); }
        }

        /// <summary>Время начала периода использования.</summary>
        [MapIgnore]
        public DateTime FromTime
        {
            // The date part is fixed and only the hour and minute are used; a From of one day or
            // more loses its day part here.
            get { return new DateTime(2000, 1, 1, GetHours(this.From), GetMinutes(this.From), 0); }
            set
            {
                // Resetting to 0 first drops any day component, so From becomes hour * 60 +
                // minute.
                this.From = 0;
                this.From = SetHours(this.From, value.Hour);
                this.From = SetMinutes(this.From, value.Minute);
            }
        }

        /// <summary>Время окончания периода использования.</summary>
        [MapIgnore]
        public DateTime ToTime
        {
            get { return new DateTime(2000, 1, 1, GetHours(this.To), GetMinutes(this.To), 0); }
            set
            {
                this.To = 0;
                this.To = SetHours(this.To, value.Hour);
                this.To = SetMinutes(this.To, value.Minute);
            }
        }

        /// <summary>
        /// Для ВШ с расписанием указывает, что после целевого режима (например, рабочие дни) надо 
        /// начинать отсчет прокта от начала/конца "вне режима"
        /// </summary>
        [MapIgnore]
        public virtual bool NeedsSchedule
        {
            // A pattern without a schedule needs none.
            get { return this.Type != TimePatternType.FromPassSchedule && this.Schedule != null && this.Schedule.IsCommitted; }
        }

        /// <summary>
        /// Округлить продолжительность карты
        /// </summary>
        protected DateTime Round(DateTime date)
        {
            // The order is day, then week, then month, then year; each step works on the result of
            // the one before, and a None step passes the value through.
            return RoundYear(RoundMonth(RoundWeek(RoundDay(date, this.DayRound), this.Options.WeekRound), this.Options.MonthRound), this.Options.YearRound);
        }

        /// <summary>
        /// Временный паттерн с неограниченным временем проката.
        /// </summary>
        [TableName("TimePattern")]
        public abstract class Endless : TimePattern
        {
            /// <summary>
            /// Дата, представляющая конец времен
            /// </summary>
            public static DateTime EndlessDate = DateTimeExtensions.MaxValue;

            /// <summary>
            /// Конструктор
            /// </summary>
            protected Endless()
            {
                this.Type = TimePatternType.Endless;
            }

            /// <summary>
            ///  Начало и конец проката - обычный отсчет
            /// </summary>
            /// <param name="timable">Объект</param>
            /// <param name="now">Текущая дата</param>
            /// <returns>Значения временных рамок проката были рассчитаны</returns>
            protected override bool SetFromSell(ITimeable timable, DateTime now)
            {
                // Truncate to whole minutes (600000000 ticks = 60 s) so stored bounds carry no
                // seconds.
                now = now.Truncate(600000000L); //seconds truncate
                timable.Start = now;
                timable.End = EndlessDate;
                return true;
            }

            /// <summary>
            /// Нет отложенного алгоритма
            /// </summary>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                return true;
            }
        }

        /// <summary>
        /// Временный паттерн с целевым временем проката
        /// </summary>
        [TableName("TimePattern")]
        public abstract class FromSell : TimePattern
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            protected FromSell()
            {
                this.Type = TimePatternType.FromSell;
            }

            /// <summary>
            /// Begin and end from sell
            /// </summary>
            protected override bool SetFromSell(ITimeable timable, DateTime now)
            {
                now = now.Truncate(600000000L); //seconds truncate
                timable.Start = now;
                var selEnd = timable.Start.AddMinutes(this.Duration);
                var roundEnd = this.Round(selEnd);
                // If rounding gives a time at or before Start, as with Round down on a short
                // duration, the unrounded end is kept so the window never ends before it starts.
                timable.End = roundEnd > timable.Start ? roundEnd : selEnd;
                return true;
            }

            /// <summary>
            /// Продолжительность обычная
            /// </summary>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                return true;
            }
        }

        /// <summary>
        /// Временный паттерн с целевым временем проката, по произошествии времени старта проката.
        /// </summary>
        [TableName("TimePattern")]
        public abstract class FromPass : TimePattern
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            protected FromPass()
            {
                this.Type = TimePatternType.FromPass;
            }

            /// <summary>
            /// Временные рамки проката карты, отсчитываемые с момента первой фиксации. (тут - начальное время и текущее)
            /// </summary>
            /// <param name="timable">Объект</param>
            /// <param name="now">Текущая дата</param>
            /// <returns>Значения временных рамок проката были рассчитаны</returns>
            protected override bool SetFromSell(ITimeable timable, DateTime now)
            {
                // On sale only Start is set, as the point the activation limits are measured from;
                // returning false leaves the pattern unapplied so the pass can finish it.
                now = now.Truncate(600000000L); //seconds truncate
                timable.Start = now;
                return false;
            }

            /// <summary>
            /// Временные рамки проката карты, отсчитываемые с момента первого прохода
            /// </summary>
            /// <param name="timable">Объект</param>
            /// <param name="now">Текущая дата</param>
            /// <returns>Значения временных рамок проката были рассчитаны</returns>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                now = now.Truncate(600000000L); //seconds truncate
                DateTime today = now.Date;
                bool @activated;
                // When activation is refused, the result tells whether the card has expired (true,
                // with End = Start) or is still waiting (false, so it can be retried).
                if (!this.CanActivate(timable, now, today, out @activated))
                {
                    return @activated;
                }

                // Minutes since the sale; if more than StartAfter have passed, the rental is
                // treated as started StartAfter minutes after the sale instead of at this pass.
                int i = (int)(now - timable.Start).TotalMinutes;
                if (this.StartAfter > 0 && i > this.StartAfter)
                {
                    timable.Start = timable.Start.AddMinutes(this.StartAfter);    
                }
                else
                {
                    timable.Start = now; //compute time pattern from it            
                }

                var selEnd = timable.Start.AddMinutes(this.Duration);
                var roundEnd = this.Round(selEnd);
                timable.End = roundEnd > timable.Start ? roundEnd : selEnd;
                
                return true;
            }

            /// <summary>
            /// Нужно ли начинать счет продолжительности?
            /// </summary>
            ///<param name="timable">Карта</param>
            /// <param name="now">Время</param>
            /// <param name="today">Текущие дата</param>
            /// <param name="acivated">Активирована?</param>
            /// <returns>Да|Нет</returns>
            protected bool CanActivate(ITimeable timable, DateTime now, DateTime today, out bool acivated)
            {
                // The out value is true only on expiry, where End equals Start and the pattern
                // counts as applied with a zero-length window.
                acivated = false;
                switch (this.ActivateType)
                {
                    case ActivateTypes.DaysToActivate:
                        var date = timable.Start.Date;
                        // The deadline is the sale date plus DaysToActivate; with 0 days, a pass
                        // is still accepted on the day of sale.
                        if (date.AddDays(this.DaysToActivate) < today)
                        {
                            timable.End = timable.Start;
                            acivated = true;
                            return false;
                        }

                        // A sale dated in the future means waiting, not expiry.
                        if (date > today)
                        {
                            return false;
                        }

                        break;
                    case ActivateTypes.Period:
                        // CanActivateTo and CanActivateFrom are compared with the full time of
                        // day, not only the date.
                        if (now > this.CanActivateTo)
                        { 
                            timable.End = timable.Start;
                            acivated = true;
                            return false;                      
                        }

                        if (now < this.CanActivateFrom)
                        {
                            return false;           
                        }

                        break;
                    default:
                        throw new InvalidOperationException("Неизвестный тип ограничения активации: " + this.ActivateType);
                }

                return true;
            }
        }

        /// <summary>
        /// Временный паттерн с целевым временем проката
        /// </summary>
        public abstract class FromPassSchedule : FromPass
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            protected FromPassSchedule()
            {
                this.Type = TimePatternType.FromPassSchedule;
            }

            /// <summary>
            /// Временные рамки проката карты, отсчитываемые с момента первого прохода
            /// </summary>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                // Only a committed schedule of type Period is accepted; anything else throws
                // instead of returning false.
                if (this.Schedule == null || this.Schedule.IsNotCommitted || this.Schedule.ScheduleType != ScheduleType.Period)
                {
                    throw new InvalidOperationException("Расписание не задано, либо оно невалидно");
                }

                now = now.Truncate(600000000L); //seconds truncate
                DateTime today = now.Date;
                bool @activated;
                if (!this.CanActivate(timable, now, today, out @activated))
                {
                    return @activated;
                }

                // The first interval that contains the pass time sets the window; the interval's
                // Start and End are minute offsets from today's midnight.
                TimingInterval timingInterval = this.Schedule.TimingIntervals.FirstOrDefault(a => a.IsIn(now, 0));
                if (timingInterval == null)
                {
                    return false; // нет таймингов по первому проходу. Ждем.
                }
                
                timable.Start = today.AddMinutes(timingInterval.Start);
                timable.End = today.AddMinutes(timingInterval.End);
                // An interval that ends exactly at midnight is extended into the next day. The
                // interval that contains the next midnight is looked up by today's date
                // (midnight), and its End is added to the midnight end.
                if (timable.End == today.AddDays(1))
                {
                    // Если конец находится в таком времени, то включаем его в режим работы на следующий день!!!
                    TimingInterval tomorrowInterval = this.Schedule.TimingIntervals.FirstOrDefault(a => a.IsIn(today, 0));
                    if (tomorrowInterval != null)
                    {
                        timable.End = timable.End.AddMinutes(tomorrowInterval.End);
                    }
                }

                // The margin widens the window on both sides; with a margin of 15 and an interval
                // of 540..1080, the rental runs from 08:45 to 18:15.
                timable.Start = timable.Start.AddMinutes(-this.AllowedBeforeOrAfter); // начинаем прокат раньше
                timable.End = timable.End.AddMinutes(this.AllowedBeforeOrAfter); // или заканчиваем прокат позже

                return true;
            }
        }

        /// <summary>
        /// Временный паттерн с фиксированным временем проката.
        /// </summary>
        [TableName("TimePattern")]
        public abstract class FixedDateTime : TimePattern
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            protected FixedDateTime()
            {
                this.Type = TimePatternType.FixedDateTime;
            }

            /// <summary>
            /// Начало проката - начальная дата периода воспроизведения, конец проката - конечная дата. (совпадают)
            /// </summary>
            /// <param name="timable">Объект</param>
            /// <param name="now">Текущая дата</param>
            /// <returns>Значения временных рамок проката были рассчитаны</returns>
            protected override bool SetFromSell(ITimeable timable, DateTime now)
            {
                // The template's fixed dates are copied as they are, without truncation or
                // rounding.
                timable.Start = this.FromDate;
                timable.End = this.ToDate;
                return true;
            }

            /// <summary>
            /// нет отложенного алгоритма
            /// </summary>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                return true;
            }
        }

        /// <summary>
        /// Временный паттерн с фиксированным временем проката во времени суток
        /// </summary>
        [TableName("TimePattern")]
        public abstract class DayFixedTime : TimePattern
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            protected DayFixedTime()
            {
                this.Type = TimePatternType.DayFixedTime;
            }

            /// <summary>
            /// Нужен ли для шаблона объект расписания? (игнорируется любой объект, если задано false)
            /// </summary>
            [MapIgnore]
            public override bool NeedsSchedule
            {
                get { return false; }
            }

            /// <summary>
            /// Начало и конец проката - выставляем в указанную временную область в текущие сутки
            /// </summary>
            /// <param name="timable">Объект</param>
            /// <param name="now">Текущая дата</param>
            /// <returns>Значения временных рамок проката были рассчитаны</returns>
            protected override bool SetFromSell(ITimeable timable, DateTime now)
            {
                now = now.Truncate(600000000L); //seconds truncate
                var date = now.Date;

                timable.Start = date.AddMinutes(this.From);

                // If To is earlier than From, the window crosses midnight; From 1320 and To 120
                // gives 22:00 to 02:00 the next day.
                var selectionEnd = this.From <= this.To
                                       ? date.AddMinutes(this.To)
                                       : date.AddDays(1).AddMinutes(this.To);

                timable.End = selectionEnd;
                return true;
            }

            /// <summary>
            /// Игнорирует счет
            /// </summary>
            protected override bool SetFromPass(ITimeable timable, DateTime now)
            {
                return true;
            }
        }

        /// <summary>Фабрика экземпляров временных шаблонов.</summary>
        public class Factory : IObjectFactory
        {
            private WeakReference lastReference;
            private bool? hasType;

            /// <summary>
            /// Создать экземпляр
            /// </summary>
            /// <param name="typeAccessor">Описатель типа</param>
            /// <param name="context">Контекст</param>
            /// <returns>Новое</returns>
            public object CreateInstance(TypeAccessor typeAccessor, InitContext context)
            {
                // Without a data reader, or with LINQ inheritance mapping already set up, no
                // subclass is chosen here and the requested type is created.
                if (context == null || context.DataSource == null ||
                    context.IsLinqSource && context.ObjectMapper.InheritanceMapping != null && context.ObjectMapper.InheritanceMapping.Count > 0)
                {
                    return typeAccessor.CreateInstance();
                }

                TimePattern result;

                TimePatternType type;

                try
                {
                    // Whether a Type column exists is cached for each reader; a new or collected
                    // reader resets the cache.
                    if (this.lastReference == null || !this.lastReference.IsAlive || this.lastReference.Target != context.DataSource)
                    {
                        this.lastReference = new WeakReference(context.DataSource);
                        this.hasType = null;
                    }

                    // A reader known to lack the Type column skips the lookup and the exception it
                    // would cause.
                    if (this.hasType == false)
                    {
                        return typeAccessor.CreateInstance();
                    }

                    type = context.MappingSchema.ConvertTo<TimePatternType, int>(
                        context.DataSource.GetInt32(
                            context.SourceObject,
                            context.DataSource.GetOrdinal("Type")));

                    this.hasType = true;
                }
                catch (IndexOutOfRangeException)
                {
                    this.hasType = false;

                    return typeAccessor.CreateInstance();
                }

                switch (type)
                {
                    case TimePatternType.Endless:
                        result = TypeAccessor<Endless>.CreateInstance();
                        break;
                    case TimePatternType.FromSell:
                        result = TypeAccessor<FromSell>.CreateInstance();
                        break;
                    case TimePatternType.FromPass:
                        result = TypeAccessor<FromPass>.CreateInstance();
                        break;
                    case TimePatternType.FixedDateTime:
                        result = TypeAccessor<FixedDateTime>.CreateInstance();
                        break;
                    case TimePatternType.DayFixedTime:
                        result = TypeAccessor<DayFixedTime>.CreateInstance();
                        break;
                    case TimePatternType.FromPassSchedule:
                        result = TypeAccessor<FromPassSchedule>.CreateInstance();
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Неизвестный тип временного шаблона: {0}", type));
                }

                return result;
            }
        }

        /// <summary>
        /// Доп. настройки округления
        /// </summary>
        [XmlType(AnonymousType = true)]
        public abstract class OptionsEx : EditableObject
        {
            /// <summary>
            /// Округлить до месяца
            /// </summary>
            [Parameter(RoundType.None)]
            public abstract RoundType MonthRound { get; set; }

            /// <summary>
            /// Округлить до недели
            /// </summary>
            [Parameter(RoundType.None)]
            public abstract RoundType WeekRound { get; set; }

            /// <summary>
            /// Округлить до года
            /// </summary>
            [Parameter(RoundType.None)]
            public abstract RoundType YearRound { get; set; }
        }
    }
}
