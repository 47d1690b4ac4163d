/*
 * Reads and writes place types. Every override only delegates to the base class and carries the
 * BLToolkit caching aspects.
 */
using System.Collections.Generic;
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Place types data access
	/// </summary>
    public abstract class PlaceTypeAccessor : Belvinix.Core.Data.Access.Base.StockDataAccess<PlaceType, PlaceTypeAccessor>
    {
        /// <summary>
        /// Writes carry ClearCache and reads carry Cache, so a change drops the cached read results
        /// instead of serving rows that are out of date.
        /// </summary>
        [ClearCacheAttribute]
		public override int Insert(DbManager db, PlaceType newObj)
		{
			// After the identity insert, AcceptChanges marks the object unchanged, so it is no
			// longer seen as edited.
			var i = InsertIndentity(db, newObj);
			newObj.AcceptChanges();
			return i;
		}

        [CacheAttribute]
        public override List<PlaceType> SelectAll(DbManager db)
        {
            return base.SelectAll(db);
        }

        [CacheAttribute]
		public override PlaceType SelectByKey(DbManager db, int id)
	    {
	        return base.SelectByKey(db, id);
	    }

        [ClearCacheAttribute]
        public override int Delete(DbManager db, PlaceType obj)
        {
            return base.Delete(db, obj);
        }

        [ClearCacheAttribute]
        public override int Update(DbManager db, PlaceType obj)
        {
            return base.Update(db, obj);
        }
    }
}
