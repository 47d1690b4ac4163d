/*
 * Inserts a Kkm through an auto-increment query rather than the base insert, then calls
 * AcceptChanges so the saved object's current values count as accepted.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Misc;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
    public abstract class KkmAccessor : StockDataAccess<Kkm, KkmAccessor>
    {
        public override int Insert(DbManager db, Kkm newObj)
        {
            var res = new AutoIncrQuery<Kkm>().Insert(db, newObj);
            newObj.AcceptChanges();
            return res;
        }
    }
}
