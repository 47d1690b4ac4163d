/*
 * Stores client categories through the stock accessor, but inserts with an auto-increment query.
 */
using BLToolkit.Data;
using BLToolkit.DataAccess;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Access
{
  [ExtendedSchema]
  [ObjectBinding(Namespace = "ClientCategory", Types = new[] {typeof (ClientCategory)}), CacheSets(MaxCacheInterval = 3600)]
  public abstract class ClientCategoryAccessor : StockDataAccess<ClientCategory, ClientCategoryAccessor>
  {
    public override int Insert(DbManager db, ClientCategory newObj)
    {
      int res = new AutoIncrQuery<ClientCategory>().Insert(db, newObj);
      // Resets the object's change tracking after the insert, so it does not look modified
      // afterwards.
      newObj.AcceptChanges();
      return res;
    }
  }
}
