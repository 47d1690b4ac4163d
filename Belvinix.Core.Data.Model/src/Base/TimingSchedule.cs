/*
 * Maps one stored schedule entry that ties a day type and a timing interval to a target object,
 * named by its id and StockName type, and keeps further settings in the serialized Data object.
 * Desctiption builds a one-line summary from whichever of these parts are in use.
 */
namespace Belvinix.Core.Data.Model.Base
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using Belvinix.Common;
    using Belvinix.Common.Misc.DataAccess;
    using Belvinix.Common.Misc.DataAccess.Base;
    using BLToolkit.Mapping;
    using BLToolkit.DataAccess;
    using BLToolkit.TypeBuilder;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.ScheduleObjects;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Расписание работы точек обслуживания.
    /// </summary>
    [MapField("TimingScheduleId", "Id")]
    [MapField("DayTypeId", "DayType.Id")]
    [MapField("TimingIntervalId", "Interval.Id")]
    [Identity(FieldName = "Id")]
    public abstract class TimingSchedule : Stock
    {
        #region Базовые свойства

        /// <summary>Связка. Тип дня.</summary>
        [Relation]
        public abstract DayType DayType { get; set; }

        /// <summary>Связка. Тайминг.</summary>
        [Relation]
        public abstract TimingInterval Interval { get; set; }

        /// <summary>
        /// Идентификатор целевого объекта
        /// </summary>
        public abstract int TargetId { get; set; }

        /// <summary>Тип целевого объекта</summary>
        [Parameter(StockName.Undefined)]
        [DbType(System.Data.DbType.Byte)]
        public abstract StockName TargetType { get; set; }

        /// <summary>
        /// Сериализованный объект с данными. Без вырезки, чтобы можно было добавлять расширения.
        /// </summary>
        [MemberMapper(typeof(SerializationMapper))]
        public abstract ScheduleData Data { get; set; }

        #endregion

        /// <summary>Описание</summary>
        [MapIgnore]
        public string Desctiption
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // DayType, Interval and Data are read without null checks, so all three must be
                // set. Each part in use appends its resource fragment in a fixed order: day type,
                // schedule, period, in-day period.
                if (this.DayType.IsCommitted)
                {
                    sb.Append(Resources.TimingSchedule_Desctiption_DayType);
                }

                if (this.Interval.IsCommitted)
                {
                    sb.Append(Resources.TimingSchedule_Desctiption_Schedule);
                }

                if (this.Data.UsePeriod)
                {
                    sb.Append(Resources.TimingSchedule_Desctiption_Period);
                }

                if (this.Data.UseIndayPeriod)
                {
                    sb.Append(Resources.TimingSchedule_Desctiption_InDay);
                }

                // The text is trimmed and capitalised only when at least one fragment was added,
                // because on an empty builder Remove at Length - 2 would throw.
                if (sb.Length > 0)
                {
                    // Cuts the last two characters off the joined fragments before the first
                    // letter is raised.
                    sb.Remove(sb.Length - 2, 2);
                    // ToUpper uses the current culture, and the upper-cased letter replaces the
                    // original first character.
                    string firstLetter = sb[0].ToString().ToUpper();
                    sb.Remove(0, 1);
                    sb.Insert(0, firstLetter);
                }
                else
                {
                    // With no part in use, the text is just the no-extension resource string,
                    // neither trimmed nor capitalised.
                    sb.Append(Resources.TimingSchedule_Desctiption_NoExtension);
                }

                return sb.ToString();
            }
        }

        /// <summary>Получить имя данной сущности для аудита</summary>
        /// <returns>Имя сущности для аудита</returns>
        public override string GetAuditEntityName()
        {
            return Resources.TimingSchedule_GetAuditEntityName;
        }
    }
}
