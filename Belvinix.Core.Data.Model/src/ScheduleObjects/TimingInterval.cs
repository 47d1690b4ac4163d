using System;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.ScheduleObjects
{
    /// <summary>
    /// Интервал расписания: Start и End - минуты от начала суток
    /// </summary>
    [TableName("TimingInterval")]
    [MapField("TimingIntervalId", "Id")]
    public abstract class TimingInterval : Stock
    {
        /// <summary>Расписание, которому принадлежит интервал</summary>
        public abstract int ScheduleId { get; set; }

        /// <summary>Начало (минуты от начала суток)</summary>
        public abstract int Start { get; set; }

        /// <summary>Окончание (минуты от начала суток)</summary>
        public abstract int End { get; set; }

        /// <summary>Шаг тарификации, минут</summary>
        public abstract int Step { get; set; }

        /// <summary>Допуск, минут</summary>
        public abstract int Delta { get; set; }

        /// <summary>Длительность, минут</summary>
        [MapIgnore]
        public int Duration
        {
            get { return End - Start; }
        }

        [MapIgnore]
        public DateTime TimeStart
        {
            get { return DateTime.MinValue.AddMinutes(Start); }
            set { Start = (int)value.TimeOfDay.TotalMinutes; }
        }

        [MapIgnore]
        public DateTime TimeEnd
        {
            get { return DateTime.MinValue.AddMinutes(End); }
            set { End = (int)value.TimeOfDay.TotalMinutes; }
        }

        /// <summary>Момент (время суток) попадает в интервал с допуском delta минут</summary>
        public bool IsIn(DateTime time, int delta)
        {
            var minutes = (int)time.TimeOfDay.TotalMinutes;
            return minutes >= Start - delta && minutes < End + delta;
        }

        /// <summary>Переносит начало интервала, не трогая окончание</summary>
        public void SetStartProperty(int start)
        {
            Start = start;
        }

        /// <summary>Проверка интервала: начало не позже окончания, в пределах суток и следующих</summary>
        public void Validate()
        {
            if (Start < 0 || End < Start)
                throw new ArgumentException("Неверный интервал: " + string.Format(Properties.Resources.TimingInterval_Description_Format2, Start, End));
        }

        [MapIgnore]
        public string Description
        {
            get
            {
                if (Start == 0 && End == 0)
                    return Properties.Resources.TimingInterval_Description_Undefined;
                return string.Format(Properties.Resources.TimingInterval_Description_Format, TimeStart, TimeEnd);
            }
        }

        public override string ToString()
        {
            return Description;
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.TimingInterval_GetAuditEntityName;
        }
    }
}
