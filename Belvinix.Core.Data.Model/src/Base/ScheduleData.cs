using System;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Настройки расписания, хранимые сериализованными в TimingSchedule.Data
    /// </summary>
    [Serializable]
    public class ScheduleData
    {
        /// <summary>Учитывать период (даты) расписания</summary>
        public bool UsePeriod { get; set; }

        /// <summary>Учитывать время внутри дня</summary>
        public bool UseIndayPeriod { get; set; }
    }
}
