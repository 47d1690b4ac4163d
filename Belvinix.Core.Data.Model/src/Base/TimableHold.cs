using System;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Заморозка срока действия стока (абонемента, билета, страховки) на период [From, To]
    /// </summary>
    [TableName("TimableHold")]
    [MapField("TimableHoldId", "Id")]
    public abstract class TimableHold : Stock
    {
        public abstract int AccountStockId { get; set; }

        public abstract DateTime From { get; set; }

        public abstract DateTime To { get; set; }

        /// <summary>Момент приходится на заморозку</summary>
        public bool Contains(DateTime time)
        {
            return time >= From && time <= To;
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.TimableHold_GetAuditEntityName;
        }
    }
}
