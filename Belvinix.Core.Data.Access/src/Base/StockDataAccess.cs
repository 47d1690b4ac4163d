/*
 * Specialises StockDataAccessNew for two id strategies. StockDataAccess inserts with a globally
 * unique id through InsertUniqueId and caches one accessor per type pair. IdentityStockDataAccess
 * lets the database assign an identity and updates through LINQ. Both call AcceptChanges only
 * after a write returns without an exception. StockDataAccess also exposes LINQ tables bound to a
 * given DbManager or to a new DataContext.
 */
namespace Belvinix.Core.Data.Access.Base {
    using BLToolkit.Aspects;
    using BLToolkit.DataAccess;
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
    public abstract class StockDataAccess<TStock, TAcc>
          : StockDataAccessNew<TStock, TAcc>
          where TStock : Stock
          where TAcc : StockDataAccess<TStock, TAcc> {
        #region static

        /// <summary>
        /// Each TStock/TAcc pair gets its own static field, so one accessor is cached per closed
        /// generic type.
        /// </summary>
        private static TAcc _instance = null;

        /// <summary>
        /// Creates the instance.
        /// </summary>
        public static TAcc CreateInstance() {
            TAcc instance = _instance;
            if (instance == null) {
                // The first call builds the accessor through BLToolkit's
                // DataAccessor.CreateInstance; later calls return that same object.
                instance = DataAccessor.CreateInstance<TAcc>();
                _instance = instance;
            }

            return instance;
        }

        #endregion

        #region IDataAccess<TStock> Members

        public override int Insert([NotNull] BLToolkit.Data.DbManager db, [NotNull] TStock newObj) {
            if (newObj == null) throw new System.ArgumentNullException("newObj");

            // The StockDataAccessNew override of InsertUniqueId assigns a global id and inserts
            // through the base Insert, so this override is not re-entered.
            InsertUniqueId(db, newObj);

            newObj.AcceptChanges();
            // Reports one row whatever InsertUniqueId returned; an exception from the insert skips
            // AcceptChanges and propagates.
            return 1;
        }

        public override int Update(
            [NotNull] BLToolkit.Data.DbManager db,
            [NotNull] TStock obj) {
            // Uses the inherited Query.Update; AcceptChanges runs only if that call did not throw.
            int result = base.Update(db, obj);
            obj.AcceptChanges();
            return result;
        }

        #endregion

        #region linq from

        public LinqToDB.ITable<TStock> GetTable(BLToolkit.Data.DbManager db) {
            return db.GetTable<TStock>();
        }

        public LinqToDB.ITable<TStock> GetTable() {
            return this.Exec(GetTable);
        }
        #region linq
        /// <summary>
        /// Создвет <see cref="Table&lt;TStock&gt;" /> для новой сессии.
        /// </summary>
        public static LinqToDB.ITable<TStock> CreateTable() {
            // Each call makes a fresh DataContext, so tables from separate CreateTable() calls do
            // not share a session.
            return CreateTable(new DataContext());
        }

        /// <summary>
        /// Создвет <see cref="Table&lt;TStock&gt;" /> для переданной сессии.
        /// </summary>
        public static LinqToDB.ITable<TStock> CreateTable(IDataContext context) {
            return context.GetTable<TStock>();
        }
        #endregion
        #endregion
    }

    //====================================================================

    /// <c>
    /// class BuhObjectDA
    ///   : BLToolkit.DataAccess.DataAccessor<BuhObject, BuhObjectDA>
    /// {
    /// 
    /// }
    /// </c>
    public abstract class IdentityStockDataAccess<TStock, TAcc>
                : StockDataAccessNew<TStock, TAcc>
                where TStock : Stock
                where TAcc : IdentityStockDataAccess<TStock, TAcc> {
        #region DataAccessor member

        public override int Insert([NotNull] BLToolkit.Data.DbManager db, [NotNull] TStock newObj) {
            InsertLinqIdentity(db, newObj);
            newObj.AcceptChanges();
            return 1;
        }

        public override int Update(
            [NotNull] BLToolkit.Data.DbManager db,
            [NotNull] TStock obj) {
            int result = UpdateLinq(db, obj);
            obj.AcceptChanges();
            return result;
        }

        #endregion
    }
}
