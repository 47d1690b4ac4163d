/*
 * Maps a named day type row. Day-based tariff extensions compare against it, and it is shown by
 * its name.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.ScheduleObjects
{
    /// <summary>
    /// Тип дня (будний, выходной, праздничный...)
    /// </summary>
    [TableName("DayType")]
    [MapField("DayTypeId", "Id")]
    public abstract class DayType : Stock, INamedEntity
    {
        public abstract string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override string GetAuditEntityName()
        {
            // The entity name for audit records is taken from localized resources.
            return Properties.Resources.DayType_GetAuditEntityName;
        }
    }
}
