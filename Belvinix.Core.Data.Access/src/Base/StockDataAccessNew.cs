/*
 * Base for Stock accessors that look up rows with BLToolkit LINQ on Id instead of the inherited
 * SqlQuery, and offers insert helpers for a global id or a database identity. SelectByKey and
 * PlainSelectByKey query db.GetTable<TStock>() and take the first match or null. PlainSelectByKey
 * also marks the stock as fully loaded and accepts its changes. InsertUniqueId gives the inherited
 * Insert a fresh global id, and the Table property runs queries through a DataContext owned by the
 * accessor.
 */
namespace Belvinix.Core.Data.Access.Base {
    using System.Collections.Generic;
    using System.Linq;

    using BLToolkit.Data.Linq;

    using Belvinix.Core.Data.Access.QueryObjects;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Обработчик BLToolkit для объектов имеющих глобальный уникальный идентификатор.
    /// </summary>
    /// <c>
    /// class BuhObjectDA
    ///  : BLToolkit.DataAccess.DataAccessor<BuhObject, BuhObjectDA>
    /// </c>
    public abstract class StockDataAccessNew<TStock, TAcc> : DataAccess<TStock, TAcc>
          where TStock : Stock
          where TAcc : StockDataAccessNew<TStock, TAcc> {
        private IDataContext _dataContext = null;

        public override TStock SelectByKey(BLToolkit.Data.DbManager db, int id) {
            return
                (from p in db.GetTable<TStock>()
                    where p.Id == id
                    select p).FirstOrDefault();
        }

        public override TStock PlainSelectByKey(BLToolkit.Data.DbManager db, int id) {
            var result =
                (from p in db.GetTable<TStock>()
                    where p.Id == id
                    select p).FirstOrDefault();
            if (result != null) {
                result.LoadState = StockLoadState.done;
                result.AcceptChanges();
            }
            return result;
        }

        public override List<TStock> SelectAll(BLToolkit.Data.DbManager db) {
            return db.GetTable<TStock>().ToList();
        }

        protected override int InsertUniqueId(BLToolkit.Data.DbManager db, TStock newObj) {
            // Example: a new stock with Id 0 receives the next global id, say 5001, before the row
            // is written; if the insert throws, Id is set back to 0 and the exception is rethrown,
            // so the object keeps its previous Id.
            int id = GetGlobalId();

            int oldId = newObj.Id;
            newObj.Id = id;
            try {
                // Calls DataAccess.Insert non-virtually; a virtual call would land in
                // StockDataAccess.Insert, which calls InsertUniqueId again and would recurse.
                return base.Insert(db, newObj);
            }
            catch {
                newObj.Id = oldId;
                throw;
            }
        }

        protected int InsertIndentity(BLToolkit.Data.DbManager db, TStock newObj) {
            var asq = new AutoIncrQuery<TStock>();
            // Assigns the identity returned by AutoIncrQuery to the object; the method returns 1
            // rather than a row count.
            newObj.Id = (int)asq.InsertAndGetIdentity(db, newObj);
            return 1;
        }

        protected virtual void InsertLinqIdentity(BLToolkit.Data.DbManager db, TStock newObj) {
            // Convert.ToInt32 throws OverflowException if the identity exceeds the int range.
            int newId = System.Convert.ToInt32(db.InsertWithIdentity(newObj));
            newObj.Id = newId;
        }

        protected int InsertLinq(BLToolkit.Data.DbManager db, TStock newObj) {
            return db.Insert(newObj);
        }

        public int UpdateLinq(BLToolkit.Data.DbManager db, TStock obj) {
            return db.Update(obj);
        }

        protected static int GetGlobalId() {
            return GlobalIdQuery.GetGlobalId();
        }

        /// <summary>
        /// Queries on this table run through the accessor's own DataContext rather than through a
        /// DbManager passed to the other methods, so they are outside any transaction opened on
        /// such a DbManager.
        /// </summary>
        public LinqToDB.ITable<TStock> Table {
            get {
                // The context is created lazily once per accessor and serves all later Table reads;
                // it gives its connection back after each query.
                if (_dataContext == null) {
                    _dataContext = new DataContext();
                }

                return _dataContext.GetTable<TStock>();
            }
        }
    }
}
