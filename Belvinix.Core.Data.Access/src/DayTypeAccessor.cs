/*
 * Reads and writes DayType records through the base stock accessor, with BLToolkit cache aspects
 * on top. The two read methods are marked for caching, and the three write methods are marked to
 * clear the cache.
 */
using System.Collections.Generic;
using BLToolkit.Aspects;
using BLToolkit.Data;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Access
{
    public abstract class DayTypeAccessor :
        StockDataAccess<DayType, DayTypeAccessor>
    {
        /// <summary>
        /// Results are cached by the BLToolkit aspect, so repeated reads can be served without
        /// querying the database.
        /// </summary>
        [Cache]
        public override List<DayType> SelectAll(DbManager db)
        {
            return base.SelectAll(db);
        }

        [Cache]
        public override DayType SelectByKey(DbManager db, int id)
        {
            return base.SelectByKey(db, id);
        }

        /// <summary>
        /// Each write is marked ClearCache so that later reads do not return cached DayType data
        /// from before the change.
        /// </summary>
        [ClearCache]
        public override int Update(DbManager db, DayType obj)
        {
            return base.Update(db, obj);
        }

        [ClearCache]
        public override int Insert(DbManager db, DayType newObj)
        {
            return base.Insert(db, newObj);
        }

        [ClearCache]
        public override int Delete(DbManager db, DayType obj)
        {
            return base.Delete(db, obj);
        }
    }
}
