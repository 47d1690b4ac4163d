/*
 * Maps a named schedule and keeps its timing intervals in a collection marked MapIgnore, so the
 * intervals are not read or written with the Schedule row. AcceptChanges covers both the mapped
 * fields and the interval collection. UserFriendlyDescription turns the intervals into readable
 * text.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.ScheduleObjects
{
    /// <summary>
    /// Расписание: набор интервалов суток
    /// </summary>
    [TableName("Schedule")]
    [MapField("ScheduleId", "Id")]
    public abstract class Schedule : Stock, INamedEntity
    {
        /// <summary>
        /// Created along with the object and never replaced; callers change its contents through
        /// TimingIntervals.
        /// </summary>
        private readonly TimingIntervalCollection _timingIntervals = new TimingIntervalCollection();

        public abstract string Name { get; set; }

        public abstract ScheduleType ScheduleType { get; set; }

        /// <summary>Интервалы расписания</summary>
        [MapIgnore]
        public TimingIntervalCollection TimingIntervals
        {
            get { return _timingIntervals; }
        }

        /// <summary>Перебор интервалов расписания</summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the intervals, not the schedule's own fields.
            return _timingIntervals.GetEnumerator();
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            // The intervals are accepted right after the mapped fields, so a save leaves neither
            // part dirty.
            _timingIntervals.AcceptChanges();
        }

        /// <summary>Описание интервалов: "с 09:00 по 12:00 и с 13:00 по 17:00"</summary>
        [MapIgnore]
        public string UserFriendlyDescription
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                foreach (TimingInterval interval in TimingIntervals)
                    sb.AppendFormat(sb.Length == 0 ? Properties.Resources.Schedule_UserFriendlyDescription_Format1 : Properties.Resources.Schedule_UserFriendlyDescription_Format2,
                        interval.TimeStart, interval.TimeEnd);
                return sb.ToString();
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.Schedule_GetAuditEntityName;
        }
    }
}
