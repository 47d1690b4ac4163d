using System;
using System.Linq;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.ScheduleObjects
{
    /// <summary>
    /// Календарь: тип каждого дня периода [Start, End]
    /// </summary>
    [TableName("Calendar")]
    [MapField("CalendarId", "Id")]
    public abstract class Calendar : Stock, INamedEntity
    {
        private readonly StockList<CalendarDay> _days = new StockList<CalendarDay>();

        public abstract string Name { get; set; }

        public abstract DateTime Start { get; set; }

        public abstract DateTime End { get; set; }

        /// <summary>Календарь, действующий сейчас (задаётся слоем доступа к данным)</summary>
        public static Func<Calendar> GetCalendar;

        /// <summary>Дни календаря</summary>
        [MapIgnore]
        public StockList<CalendarDay> Days
        {
            get { return _days; }
        }

        /// <summary>Есть ли в календаре день этого момента</summary>
        public bool ContainsDateTime(DateTime time)
        {
            return Days.Any(d => d.Date == time.Date);
        }

        /// <summary>Каждый день периода имеет тип</summary>
        [MapIgnore]
        public bool IsConsistent
        {
            get { return Start <= End && Days.Count == (End.Date - Start.Date).Days + 1; }
        }

        /// <summary>
        /// Тип дня, на который приходится момент; null, если день вне календаря
        /// </summary>
        public DayType GetDayType(DateTime time)
        {
            var day = Days.FirstOrDefault(d => d.Date == time.Date);
            return day != null ? day.DayType : null;
        }

        public override string ToString()
        {
            return Name;
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.Calendar_GetAuditEntityName;
        }
    }

    /// <summary>
    /// День календаря и его тип
    /// </summary>
    [TableName("CalendarDay")]
    [MapField("CalendarDayId", "Id")]
    [MapField("DayTypeId", "DayType.Id")]
    [MapField("CalendarId", "Calendar.Id")]
    public abstract class CalendarDay : Stock
    {
        public abstract DateTime Date { get; set; }

        /// <summary>Календарь, которому принадлежит день</summary>
        public abstract Calendar Calendar { get; set; }

        public abstract DayType DayType { get; set; }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.CalendarDay_GetAuditEntityName;
        }
    }
}
