/*
 * Generic accessor for service point types. Its queries filter rows by the SpType code mapped from
 * T, and full loads attach detail data through ServicePointDetailAccessor, mark the object Loaded
 * and accept its changes. Update runs in one transaction that writes the service point, inserts
 * and deletes detail links from the AccountStocks change lists, then updates dirty stocks. Delete
 * removes each linked stock before the service point. Overloads without a DbManager go through
 * Exec, and the detail insert and delete methods carry ClearCache for LookupInterfaceManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access
{
    public abstract class ServicePointAccessor<T, TA> : DataAccess<T, TA>, IServicePointAccessor
        where T : ServicePoint
        where TA : DataAccess<T, TA>
    {
        #region paired details work

        [ClearCache(typeof (LookupInterfaceManager))]
        public virtual int InsertDetail<TSp, TStock>(DbManager db, TSp master, TStock detail)
            where TSp : ServicePoint
            where TStock : AccountStock
        {
            // A new ServicePointDetailAccessor bound to db is created on each call, so the link is
            // written over the caller's connection.
            var detailService = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            return detailService.InsertServicePointDetail(master, detail);
        }

        public int InsertDetail<TSp, TStock>(TSp master, TStock detail)
            where TSp : ServicePoint
            where TStock : AccountStock
        {
            // Exec supplies the DbManager and forwards to the overload above.
            return this.Exec(InsertDetail, master, detail);
        }

        [ClearCache(typeof(LookupInterfaceManager))]
        public virtual int DeleteDetail<TSp, TStock>(DbManager db, TSp master, TStock detail) 
            where TSp : ServicePoint
            where TStock : AccountStock
        {
            var detailService = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            return detailService.DeleteServicePointDetail(master, detail);
        }

        public int DeleteDetail<TSp, TStock>(TSp master, TStock detail)
            where TSp : ServicePoint
            where TStock : AccountStock
        {
            return this.Exec(DeleteDetail, master, detail);
        }

        #endregion


        #region Overrides of DataAccess<T,TA>

        public override T SelectByKey(DbManager db, int id)
        {
            // The type code for T narrows the lookup, so an id that belongs to another service
            // point type yields null.
            ServicePointType typecode = ServicePoint.GetSpTypeCode(typeof(T));
            var t = (from sp in db.GetTable<T>()
                     where sp.Id == id && sp.SpType == typecode
                     select sp).
                FirstOrDefault();
            if (t == null)
                return null;
            var spAccessor = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            spAccessor.Load(db, t);
            // Setting Loaded and accepting changes after the detail load leaves the object
            // unmodified, so the loaded details are not treated as edits.
            t.LoadState = StockLoadState.Loaded;
            t.AcceptChanges();
            return t;
        }

        public override List<T> SelectAll(DbManager db)
        {
            var spAccessor = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            var list = SelectAllPlain(db);
            // An empty result returns at once, before any detail accessor work.
            if (list.Count == 0) 
                return list;
            foreach (var item in list)
            {
                spAccessor.Load(db, item);
                item.LoadState = StockLoadState.Loaded;
                item.AcceptChanges();
            }
            return list;
        }

        public List<T> SelectAllPlainBySuperAccount(DbManager db, [NotNull] SuperAccount superAccount)
        {
            var spAccessor = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            // Unlike SelectAllBySuperAccount, no SuperAccount assignment, Load, LoadState or
            // AcceptChanges step runs on the returned items.
            return spAccessor.SelectBySuperAccountId<T>(db, superAccount.Id);
        }

        public List<T> SelectAllBySuperAccount(DbManager db, [NotNull] SuperAccount superAccount)
        {
            var spAccessor = DataAccessor.CreateInstance<ServicePointDetailAccessor>(db);
            var list = spAccessor.SelectBySuperAccountId<T>(db, superAccount.Id);
            if (list.Count == 0) 
                return list;
            foreach (var item in list)
            {
                // The given superAccount is assigned before Load, and the later AcceptChanges
                // keeps that assignment from leaving the item modified.
                item.SuperAccount = superAccount;
                spAccessor.Load(db, item);
                item.LoadState = StockLoadState.Loaded;
                item.AcceptChanges();
            }
            return list;
        }

        public List<T> SelectAllBySuperAccount([NotNull] SuperAccount superAccount)
        {
            return this.Exec(SelectAllBySuperAccount, superAccount);
        }

        private List<T> SelectAll(DbManager db, IList superAccountsList)
        {
            var list = new List<T>();
            // Each element is cast to SuperAccount, and the results are concatenated in list
            // order; for example, accounts with 3 and 2 points give 5 items.
            foreach (SuperAccount item in superAccountsList)
            {
                list.AddRange(this.SelectAllBySuperAccount(item));
            }
            return list;
        }

        public List<T> SelectAll(IList superAccountsList)
        {
            return this.Exec(SelectAll, superAccountsList);
        }

        public List<T> SelectAllPlain(DbManager db)
        {
            ServicePointType type = ServicePoint.GetSpTypeCode(typeof(T));
            // Only rows whose SpType matches T's code are returned, without details and without
            // touching their change state.
            return (from t in db.GetTable<T>()
                    where t.SpType == type
                    select t).ToList(); 
        }

        public List<T> SelectAllPlain()
        {
            return this.Exec(SelectAllPlain);
        }

        [ClearCache(typeof(LookupInterfaceManager))]
        public override int Update(DbManager db, [Belvinix.Common.Misc.JetBrains.Annotations.NotNull]T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            // AcceptChanges comes last because ProcessDetails reads the NewItems and DelItems
            // change lists that it resets.
            return this.InternalTransaction(db, () =>
                {
                    int res = BaseUpdate(db, obj);
                    ProcessDetails(db, obj);
                    obj.AcceptChanges();
                    return res;
                });
        }

        private void ProcessDetails(DbManager db, T obj)
        {
            // Links are added for new stocks and removed for deleted ones; the stocks themselves
            // are not inserted or deleted here.
            foreach (AccountStock item in obj.AccountStocks.NewItems)
            {
                InsertDetail(db, obj, item);
            }
            foreach (AccountStock item in obj.AccountStocks.DelItems)
            {
                DeleteDetail(db, obj, item);
            }
            // Created with db, so item updates take part in the transaction of the
            // caller.
            var accessor = AccountStockAccessor.CreateInstance(db);
            foreach (AccountStock item in obj.AccountStocks)
            {
                // Only dirty stocks are written, and the loop covers current items, not DelItems.
                if (!item.IsDirty) 
                    continue;
                accessor.Update(db, item);
            }
        }

        private int BaseUpdate(DbManager db, T obj)
        {
            // Calls the inherited Update, which bypasses this class's override and its detail
            // processing.
            return base.Update(db, obj);
        }

        public override int Insert(DbManager db, [Belvinix.Common.Misc.JetBrains.Annotations.NotNull] T newObj)
        {
            if (newObj == null)
                throw new ArgumentNullException("newObj");
            // No detail processing happens here; only the service point row is inserted through
            // AutoIncrQuery.
            var buf = new AutoIncrQuery<T>().Insert(db, newObj);
            newObj.AcceptChanges();
            return buf;
        }

        public override int Delete(DbManager db, T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return this.InternalTransaction(db, () =>
            {
                AccountStockAccessor detailService = AccountStockAccessor.CreateInstance(db);
                foreach (AccountStock item in obj.AccountStocks)
                {
                    // For each stock, the link row goes before the stock itself, and the service
                    // point row is deleted last, all inside one transaction.
                    ServicePointDetailAccessor.DeleteDetail(db, obj, item);
                    detailService.Delete(item);
                }
                return Query.Delete(db, obj);
            });
        }

        #endregion

        #region mass methods

        public int SetActiveToAllDetails(Category category, bool active, ServicePointType? type)
        {
            return this.Exec(SetActiveToAllDetails, category, active, type);
        }

        public int SetActiveToAllDetails(DbManager db, Category category, bool active, ServicePointType? type)
        {
            IQueryable<ServicePoint> spTable = db.GetTable<ServicePoint>();
            // With type null, service points of every type are included.
            if(type != null)
                spTable = spTable.Where(_ => _.SpType == type.Value);
            // Joins service points to their detail info rows, which gives the stock ids attached
            // to them.
            var spInfoTable = from s in spTable
                              join d in db.GetTable<ServicePointDetailAccessor.ServicePointInfo>() on s.Id equals d.ServicePointId
                              select d;
            var query = from a in db.GetTable<AccountStock>()
                        join d in spInfoTable on a.Id equals d.StockInfoId
                        where a.StockCategory.Id == category.Id
                        select a;
            // A bulk update sets IsActive on matching stocks in the database and returns the
            // affected row count; objects already loaded are not refreshed.
            return query.Set(_ => _.IsActive, active).Update();
        }

        #endregion
    }
}
