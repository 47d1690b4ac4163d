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
        private readonly TimingIntervalCollection _timingIntervals = new TimingIntervalCollection();

        public abstract string Name { get; set; }

        public abstract ScheduleType ScheduleType { get; set; }

        /// <summary>Интервалы расписания</summary>
        [MapIgnore]
        public TimingIntervalCollection TimingIntervals
        {
            get { return _timingIntervals; }
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            _timingIntervals.AcceptChanges();
        }

        public override string ToString()
        {
            return string.Format(Properties.Resources.Schedule_UserFriendlyDescription_Format1, Name, TimingIntervals.Count);
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.Schedule_GetAuditEntityName;
        }
    }
}
