/*
 * Defines BLToolkit-based accessor bases for simple objects, categories and Stock. DataAccess<T,
 * A> gives most operations two overloads. One takes no connection and hands the DbManager overload
 * to Exec. The other runs on a given DbManager and forwards to the SqlQuery<T> in Query, so
 * subclasses change behaviour by overriding the virtual DbManager overloads. The untyped Simple*
 * members check the runtime type and route into the same typed overloads. ITimableDataAccessorBase
 * links TimePatterns after each upload, and StockAccessor finds a Stock's concrete type from a
 * descriptor and picks an accessor for it.
 */
namespace Belvinix.Core.Data.Access.Base {
    using System.Collections;
    using System.Collections.Generic;

    using BLToolkit.Aspects;
    using BLToolkit.Data;
    using BLToolkit.DataAccess;
    using BLToolkit.Reflection;

    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Access.QueryObjects;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    using CanBeNullAttribute = Belvinix.Common.Misc.JetBrains.Annotations.CanBeNullAttribute;

    /// <summary>
    /// Обработчик BLToolkit для простых объектов
    /// </summary>
    /// <c>
    /// class BuhObjectDA
    ///  : BLToolkit.DataAccess.DataAccessor<BuhObject, BuhObjectDA>
    /// </c>
    public abstract partial class DataAccess<T, A> :
            BLToolkit.DataAccess.DataAccessor<T, A>,
            IDataAccess<T>
          where A : DataAccess<T, A>
    {
        /// <summary>
        /// InsertUniqueId reaches this field only through the virtual GlobalIdQuery property, so a
        /// subclass can substitute another query object by overriding the property.
        /// </summary>
        protected GlobalIdQuery _globalIdQuery =
            new GlobalIdQuery();
        /// <summary>
        /// Backing query object for the default CRUD overloads, which read it only through the
        /// virtual Query property.
        /// </summary>
        protected SqlQuery<T> _query =
            new SqlQuery<T>();

        /// <value>
        /// Объект для выполнения запросов.
        /// </value>
        protected virtual SqlQuery<T> Query {
            get { return _query; }
        }

        protected virtual GlobalIdQuery GlobalIdQuery {
            get { return _globalIdQuery;  }
        }

        /// <summary>
        /// Inserts the unique id.
        /// </summary>
        /// <param name="newObj">The new obj.</param>
        protected int InsertUniqueId(T newObj)
        {
            // Hands the DbManager overload below to Exec; that virtual overload decides how the id
            // is produced, and StockDataAccessNew replaces it with a global-id insert.
            return this.Exec(InsertUniqueId, newObj);
        }

        protected virtual int InsertUniqueId(DbManager db, T newObj)
        {
            return GlobalIdQuery.Insert(db, newObj);
        }

        /// <summary>
        /// Ищет объект по его идентификатору.
        /// </summary>
        /// <param name="id">Индентификатор объекта в субд.</param>
        /// <returns>Полностью загруженный объект или null.</returns>
        /// <c>
        /// MyDataAccess dataAccess = new MyDataAccess();
        /// BaseObject foundOrNullObject = null;
        /// int objId = 10;
        /// foundOrNullObject = dataAccess.SelectByKey(objId);
        /// if (foundOrNullObject == null)
        /// {
        ///     foundOrNullObject = new BaseObject(); //Для простоты примера
        /// }
        /// </c>
        [CanBeNull]
        public T SelectByKey(int id)
        {
            // Connectionless wrapper; to change lookup behaviour, override the DbManager overload
            // that this call is routed to.
            return this.Exec(SelectByKey, id);
        }

        [CanBeNull]
        public virtual T SelectByKey(DbManager db, int id)
        {
            // StockDataAccessNew overrides this with a LINQ query on Id, so stock accessors do not
            // use Query for key lookups.
            return Query.SelectByKey(db, id);
        }

        public List<T> SelectAll()
        {
            return this.Exec(SelectAll);
        }

        public virtual List<T> SelectAll(DbManager db)
        {
            return Query.SelectAll(db);
        }

        public int Insert(T newObj)
        {
            return this.Exec(Insert, newObj);
        }

        public virtual int Insert(
            [NotNull] DbManager db,
            [NotNull] T newObj)
        {
            return Query.Insert(db, newObj);
        }

        /// <summary>
        /// Only this connectionless overload carries ClearCache; calling the DbManager overload
        /// directly does not go through that attribute.
        /// </summary>
        [ClearCache]
        public int Delete(T obj)
        {
            return this.Exec(Delete, obj);
        }

        public virtual int Delete(DbManager db, T obj)
        {
            return Query.Delete(db, obj);
        }

        public int Update(T obj)
        {
            return this.Exec(Update, obj);
        }

        public virtual int Update(
            DbManager db,
            [NotNull] T obj)
        {
            return Query.Update(db, obj);
        }

        #region IDataAccess<T> Members

        public virtual T PlainSelectByKey(DbManager db, int id)
        {
            // This base version only marks LoadState done, and only when the loaded object is a
            // Stock; other types come back exactly as Query loaded them.
            T result = Query.SelectByKey(db, id);
            if (result != null)
            {
                Stock s = result as Stock;
                if (s != null)
                    s.LoadState = StockLoadState.done;
            }
            return result;
        }

        public T PlainSelectByKey(int id)
        {
            return this.Exec(PlainSelectByKey, id);
        }

        public void Dispose()
        {
            // Disposes the accessor's own DbManager if it has one; DbManager instances passed into
            // the overloads remain the caller's to dispose.
            if (DbManager != null)
                DbManager.Dispose();
        }

        #endregion

        #region ISimpleDataAccess Members

        public object SimpleSelectByKey(int id)
        {
            return this.Exec(SimpleSelectByKey, id);
        }

        public virtual object SimpleSelectByKey(DbManager db, int id)
        {
            // Goes through the virtual typed overload, so an override of SelectByKey also changes
            // what the untyped path returns.
            return SelectByKey(db, id);
        }

        public IList SimpleSelectAll()
        {
            return this.Exec(SimpleSelectAll);
        }

        public virtual IList SimpleSelectAll(DbManager db)
        {
            return SelectAll(db);
        }

        public int SimpleUpdate(object obj)
        {
            return this.Exec(SimpleUpdate, obj);
        }

        public virtual int SimpleUpdate(DbManager db, object obj)
        {
            // The null check must come first because CheckIsTypeof_T builds its message from
            // obj.GetType() and needs a non-null object.
            if (obj == null) throw new System.ArgumentNullException("obj");
            CheckIsTypeof_T(obj);
            return Update(db, (T)obj);
        }

        public int SimpleInsert(object newObj)
        {
            return this.Exec(SimpleInsert, newObj);
        }

        public virtual int SimpleInsert(DbManager db, object newObj)
        {
            if (newObj == null) throw new System.ArgumentNullException("newObj");
            CheckIsTypeof_T(newObj);
            return Insert(db, (T)newObj);
        }

        public virtual int SimpleDelete(object obj)
        {
            return this.Exec(SimpleDelete, obj);
        }

        public virtual int SimpleDelete(DbManager db, object obj)
        {
            if (obj == null) throw new System.ArgumentNullException("obj");
            CheckIsTypeof_T(obj);
            return Delete(db, (T)obj);
        }

        public virtual IList SelectLookup(DbManager db)
        {
            // Lookup lists are by default the whole SelectAll result, returned as IList through
            // SimpleSelectAll.
            return SimpleSelectAll(db);
        }

        public IList SelectLookup()
        {
            return this.Exec(SelectLookup);
        }

        #endregion

        #region methods
        /// <summary>
        ///  Проверяет, относится ли объект (value/parameter) к классу <typeparamref name="T"/> 
        /// </summary>
        /// <param name="obj">Object to check</param>
        protected virtual void CheckIsTypeof_T([NotNull]object obj)
        {
            // Example: with T = Stock, passing a string throws ArgumentException reading "Expected
            // <T's full name>, but was System.String"; objects of any type derived from T pass.
            if (!(obj is T))
            {
                throw new System.ArgumentException(IllegalTypeOfObjFormattedMessage(obj));
            }
        }
        /// <summary>
        /// Конвертирует неторипизированный список в типизированный 
        /// </summary>
        protected List<L> ToList<L>(IList al)
        {
            // Each element is cast to L, so a wrong element type throws InvalidCastException; an
            // empty list yields an empty List<L>.
            var result = new List<L>();
            foreach (object o in al)
            {
                result.Add((L)o);
            }
            return result;
        }

        private static string IllegalTypeOfObjFormattedMessage(object newObj)
        {
            return string.Format(
                    @"Illegal type of obj. Expected {0}, but was {1}",
                    typeof(T).FullName,
                    newObj.GetType().FullName);
        }
        #endregion

        #region static
        
        #region consts

        private const string DataBaseStructureVersionSPName = "structureVersion";
        #endregion

        public static int GetDataBaseStructureVersion()
        {
            // Opens its own DbManager and disposes it after the version is read; use the other
            // overload to stay inside an existing session.
            using (DbManager db = new DbManager())
            {
                return GetDataBaseStructureVersion(db);
            }
        }
        public static int GetDataBaseStructureVersion(DbManager db)
        {
            // Runs the stored procedure named by DataBaseStructureVersionSPName on the given
            // DbManager and reads the scalar result as int; the caller keeps ownership of db.
            db.SetSpCommand(DataBaseStructureVersionSPName);
            return db.ExecuteScalar<int>();
        }

        #endregion
    }

    //================================================================

    public abstract class ITimableDataAccessorBase<T, P, TA>
        : CategoryAccessorBase<T, P, TA>
        where T : P
        where P : Category, ITimePattern
        where TA : ITimableDataAccessorBase<T, P, TA>
    {

        /// <summary>
        /// A static field of a generic class, so one TimePattern accessor is created per closed
        /// ITimableDataAccessorBase type and shared by all its instances.
        /// </summary>
        private static readonly TimePatternAccessor _timePatternAccessor =
            TimePatternAccessor.CreateInstance();
                
        protected override void DoUploadInternal(DbManager db, IList list, System.Type type)
        {
            // Accepts P or any type derived from it, such as T; anything else is rejected before
            // the base upload touches the list.
            if (!TypeHelper.IsSameOrParent(typeof(P), type))
            {
                throw new System.ArgumentException(
                    "Тип: " + type.FullName + " не унаследован от TypableStockBase, ITimeable");
            }
            base.DoUploadInternal(db, list, type);
            // Linking runs after the base upload, so the objects it fills are the ones that get
            // their time patterns.
            MapTimePatterns(db, list);
        }

        /// <summary>
        /// A single object (DoUpload gives a list of one this way) gets its TimePattern as a list does.
        /// </summary>
        protected override void DoUploadInternal(DbManager db, object obj)
        {
            base.DoUploadInternal(db, obj);
            MapTimePatterns(db, new ArrayList {obj});
        }

        private static void MapTimePatterns(DbManager db, IList clossingResults)
        {
            // Every upload reads the whole TimePattern table and passes it, with the objects typed
            // as P, to RelationsHelper.MapResultSets for linking.
            List<TimePattern> timePatterns = _timePatternAccessor.SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, new object[] {typeof(P), clossingResults, typeof(TimePattern), timePatterns});
        }
        
    }
    //====================================================================
    public class StockAccessor : DataAccessor<Stock, StockAccessor>
    {
        public virtual Stock Select(DbManager db, Belvinix.Core.Data.Model.Interfaces.IStockDescriptor stockDescriptor)
        {
            // The descriptor's type id selects the concrete Stock subtype; an id that
            // MapDictionary does not know throws an ArgumentException with no message.
            System.Type type =
                MapDictionary.BltObjectType(stockDescriptor.StockTypeId);
            if (type == null)
            {
                throw new System.ArgumentException();
            }

            Stock result = null;

            // A registered accessor is preferred so its overrides apply; otherwise a plain
            // SqlQuery selects by key for the runtime type.
            ISimpleDataAccess accessor = MapDictionary.GetAccessorFor(type);
            if (accessor != null)
            {
                // The "as Stock" cast turns both a missing row and a non-Stock result into null.
                result = accessor.SimpleSelectByKey(db, stockDescriptor.StockId) as Stock;
            }
            else
            {
                result =
                    new SqlQuery().SelectByKey(db, type, stockDescriptor.StockId) as Stock;
            }

            if (result == null && result == null)
            {
                return null;
            }

            return result;
        }
        /// <summary>
        /// Получает конкретный <see cref="Stock"/> по переданному дескриптору.
        /// </summary>
        /// <param name="stockDescriptor">
        /// Дескриптор необходимого <see cref="Stock"/>. 
        /// </param>
        /// <returns>
        /// <see cref="Stock"/>, найденный по переданному дескриптору.
        /// </returns>
        public virtual Stock Select(Belvinix.Core.Data.Model.Interfaces.IStockDescriptor stockDescriptor)
        {
            // Gets a DbManager from the accessor and, in finally, disposes it only when
            // DisposeDbManager is set, so an accessor bound to a shared DbManager leaves it open.
            DbManager db = GetDbManager();
            try
            {
               
                return Select(db, stockDescriptor);
            }
            finally
            {
                if (DisposeDbManager) Dispose(db);
            }
        }
    }

    
}
