/*
 * Gives the external seller accessor an insert that hands the work to a generic auto-increment
 * query object instead of using the base insert.
 */
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.ExternalSellers;

namespace Belvinix.Core.Data.Access
{
    public abstract class ExternalSellerAccessor : DataAccess<ExternalSeller, ExternalSellerAccessor>
    {
        public override int Insert(DbManager db, ExternalSeller newObj)
        {
            // A new AutoIncrQuery is built on each call, and its Insert result is returned to the
            // caller unchanged.
            return new AutoIncrQuery<ExternalSeller>().Insert(db, newObj);
        }
    }
}
