/*
 * Reads and writes procat service points. Lookups by key or by code fill in the point's details
 * through a ServicePointDetailAccessor on the same DbManager, then accept changes on the point and
 * its super account, so a freshly read object starts unmodified. Inserting a point also inserts
 * each of its account stocks.
 */
using System;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.ServicePoints;

namespace Belvinix.Core.Data.Access
{
    public abstract class ProcatServiceAccessor
        : ServicePointAccessor<ProcatService, ProcatServiceAccessor>
    {
        public override ProcatService SelectByKey(DbManager db, int id)
        {
            var detailAccessor = DataAccessor.CreateInstance<ServicePointDetailAccessor>(
                db);

            var ps = this.Query.SelectByKey(db, id);
            // A missing row returns null before any detail loading.
            if (ps == null)
                return null;
            detailAccessor.Load(db, ps);
            // Detail loading sets properties on both objects, so accepting changes here keeps the
            // loaded point from looking edited.
            ps.SuperAccount.AcceptChanges();
            ps.AcceptChanges();
            return ps;
        }

        protected static ProcatService SelectByCodeInternal(DbManager db, string code)
        {
            // Only Procat-type points match. If several share the code, the first row the query
            // yields is taken; if none match, the result is null.
            return db.GetTable<ProcatService>().Where(_ => _.Code == code).Where(_ => _.SpType == Belvinix.Common.ServicePointType.Procat).FirstOrDefault();
        }
        public ProcatService SelectByCode(string code)
        {
            var db = GetDbManager();
            try
            {
                var res = SelectByCodeInternal(db, code);
                if (res == null)
                    return null;
                DataAccessor.CreateInstance<ServicePointDetailAccessor>(db).Load(db, res);
                res.SuperAccount.AcceptChanges();
                res.AcceptChanges();
                return res;
            }
            finally
            {
                // The DbManager is disposed only when DisposeDbManager is set.
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        private static int CountPsWithNoCode(DbManager db, int saId)
        {
            // Counts the given super account's procat points whose code is null or an empty
            // string.
            return db.GetTable<ProcatService>().Where(_ => _.SuperAccount.Id == saId).Where(_ => _.Code == null || _.Code == "").Where(_=>_.SpType == Belvinix.Common.ServicePointType.Procat).Count();
        }
        public int CountPsWithNoCode(int saId)
        {
            return this.Exec<int, int>(CountPsWithNoCode, saId);
        }

        public override int Insert(DbManager db, ProcatService newObj)
        {
            // The point row is inserted first and its result is returned. Each account stock is
            // then inserted through an accessor created on the same DbManager.
            var res = base.Insert(db, newObj);
            var stockAccessor = DataAccessor.CreateInstance<AccountStockAccessor>(db);
            foreach (var accountStock in newObj.AccountStocks)
            {
                stockAccessor.Insert(accountStock);
            }
            return res;
        }
    }
}
