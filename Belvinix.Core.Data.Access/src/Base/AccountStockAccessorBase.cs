/*
 * Loads and updates account stocks of BLToolkit-mapped types. Base AccountStock rows are selected
 * for a super account or a service point, optionally narrowed by stock type and active flag.
 * Extension rows of each extendable concrete type are then fetched in one query per type and
 * copied onto the base objects, and uploads and categories are attached. Several query strings are
 * built once and cached in static fields of each closed generic type, using the provider's name
 * conversions. Balance changes go through TransactionUpdate, whose SQL comes from the nested
 * QueryHelper so Amount is incremented by a delta instead of overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Reflection.Extension;
using BLToolkit.Reflection.MetadataProvider;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Access.Base
{
    /// <summary>
    /// T is the concrete stock type handled, P its AccountStock-derived parent used for extension
    /// rows, and A the accessor itself, so base-class statics and caches are separate for each
    /// closed type.
    /// </summary>
    public abstract class AccountStockAccessorBase<T, P, A> : TypableStockAccessorBase<T, P, A>, IAccountStockAccessor, ISimpleDataAccess
        where T : P
        where P : AccountStock
        where A : AccountStockAccessorBase<T, P, A>
    {
        /// <summary>
        /// Mutable static shared by every caller of this closed type; it decides the active filter
        /// for the SelectAll overloads that take no explicit flag, including the service point one.
        /// </summary>
        public static bool ActiveOnly = false;

        /// <summary>
        /// One name serves three purposes: the mapper lookup that enables delta updates, the
        /// parameter whose value is replaced by the delta, and the column written as an increment.
        /// </summary>
        private static readonly string AmountFieldName = "Amount";
        private static string _selectForSa;
        private static string _selectForSp;
        /// <summary>
        /// Created once per closed type and reused by AttachCategories for every upload.
        /// </summary>
        private static readonly CategoryAccessor _categoryAccessor = StockDataAccess<Category, CategoryAccessor>.CreateInstance();

        /// <summary>
        /// BLToolkit generates the body from this attribute; unlike GetSelectForSp, the table and
        /// column names are written literally rather than converted by the provider.
        /// </summary>
        [SqlQuery(@"SELECT si.* FROM AccountStock si
						INNER JOIN ServicePointInfo spi ON spi.StockInfoId = si.AccountStockId
						WHERE spi.ServicePointId = @servicePointId")]
        public abstract List<AccountStock> SelectForServicePoint(DbManager db, int servicePointId);

        /// <summary>
        /// The unfiltered text is cached in _selectForSa on the first call and built with that
        /// call's provider; the type filter is appended per call and never cached.
        /// </summary>
        private string GetSelectForSa(DbManager db, params StockName[] stocks)
        {
            if (string.IsNullOrEmpty(_selectForSa))
            {
                _selectForSa = string.Format(@"
								SELECT t.* FROM {0} t
								WHERE t.StockType != 36 AND t.{1} = {2}",
                      db.DataProvider.Convert(GetTableName(typeof(AccountStock)), ConvertType.NameToQueryTable),
                      db.DataProvider.Convert("SuperAccountId", ConvertType.NameToQueryField),
                      db.DataProvider.Convert("sid", ConvertType.NameToQueryParameter));
            }

            if (stocks.Length > 0)
            {
                var sbId = new StringBuilder();
                // StockName.AccountStock is skipped. If it is the only name passed, no type filter
                // is added.
                foreach (var stockName in stocks.Where(a => a != StockName.AccountStock))
                {
                    // Each name is written as its numeric byte value followed by ", ". For names
                    // that cast to 3 and 5 the builder holds "3, 5, ", and the Remove below trims
                    // it to "3, 5".
                    sbId.AppendFormat("{0}, ", (byte)stockName);
                }
                if (sbId.Length == 0)
                {
                    return _selectForSa;
                }
                sbId.Remove(sbId.Length - 2, 2);

                string filterByKinds = string.Format(" AND t.{0} IN ({1})",
                    db.DataProvider.Convert("StockType", ConvertType.NameToQueryField),
                    sbId);
                return _selectForSa + filterByKinds;
            }
            return _selectForSa;
        }

        /// <summary>
        /// Built once and cached like _selectForSa: it joins ServicePointInfo on StockInfoId to
        /// select the stocks of one service point through the sid parameter.
        /// </summary>
        private string GetSelectForSp(DbManager db)
        {
            if (!string.IsNullOrEmpty(_selectForSp))
            {
                return _selectForSp;
            }

            _selectForSp = string.Format(@"
										SELECT t.* FROM {0} t
										INNER JOIN {1} spi ON spi.{2} = t.{3}
										WHERE spi.{4} = {5}",
                      db.DataProvider.Convert(GetTableName(typeof(AccountStock)), ConvertType.NameToQueryTable),
                      db.DataProvider.Convert("ServicePointInfo", ConvertType.NameToQueryTable),
                      db.DataProvider.Convert("StockInfoId", ConvertType.NameToQueryField),
                      db.DataProvider.Convert("AccountStockId", ConvertType.NameToQueryField),
                      db.DataProvider.Convert("ServicePointId", ConvertType.NameToQueryField),
                      db.DataProvider.Convert("sid", ConvertType.NameToQueryParameter));
            return _selectForSp;
        }

        /// <summary>
        /// Not cached because the table and the stock type change with each extendable type. The
        /// resulting query matches rows by owner and stock type; the active filter is applied in
        /// memory by SelectExtensions.
        /// </summary>
        private string GetSelectForSaEx(DbManager db, Type type, int stockType)
        {
            return string.Format(@"
								SELECT t.* FROM {0} t
								WHERE (t.{1} = {2}) AND ({5} = {6})",
                db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable),
                db.DataProvider.Convert("SuperAccountId", ConvertType.NameToQueryField),
                db.DataProvider.Convert("sid", ConvertType.NameToQueryParameter),
                db.DataProvider.Convert("IsActive", ConvertType.NameToQueryField),
                db.DataProvider.Name == "PostgreSQL" ? "" : "=1",
                db.DataProvider.Convert("StockType", ConvertType.NameToQueryField), stockType);
        }

        /// <summary>
        /// The base select leaves Owner holding only an id. It is replaced by a fully loaded
        /// SuperAccount, then AcceptChanges clears change tracking so the swap does not count as an
        /// edit.
        /// </summary>
        public override T SelectByKey(DbManager db, int id)
        {
            T accountStock = base.SelectByKey(db, id);
            if (accountStock != null)
            {
                accountStock.Owner = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().PlainSelectByKey(
                    db, accountStock.Owner.Id);
                ((EditableObject)accountStock).AcceptChanges();
            }
            return accountStock;
        }

        public List<AccountStock> SelectAllActive(DbManager db, SuperAccount sa)
        {
            // Resolves to the protected overload with isActive true and no stock names, so no type
            // filter is added.
            return SelectAll(db, sa, true);
        }

        public List<AccountStock> SelectAll(DbManager db, SuperAccount sa, params StockName[] stocks)
        {
            return SelectAll(db, sa, ActiveOnly, stocks);
        }

        public List<AccountStock> SelectAll(SuperAccount sa, params StockName[] stocks)
        {
            return this.Exec(SelectAll, sa, stocks);
        }

        /// <summary>
        /// The isActive argument controls both the base-row filter and which extension rows are
        /// merged.
        /// </summary>
        protected virtual List<AccountStock> SelectAll(DbManager db, SuperAccount sa, bool isActive, params StockName[] stocks)
        {
            // Every stock type is read through the AccountStock mapping here; type-specific
            // columns arrive later from SelectExtensions.
            List<AccountStock> result =
                db.SetCommand(GetSelectForSa(db, stocks),
                              db.Parameter(db.DataProvider.Convert("sid", ConvertType.NameToCommandParameter).ToString(), sa.Id)).
                    ExecuteList<AccountStock>();

            // Active filtering happens in memory after the full owner query, not in SQL.
            if (isActive)
            {
                result = result.Where(a => a.IsActive).ToList();
            }

            SelectExtensions(db, result, sa, isActive);
            MakeUploads(db, result);
            return result;
        }

        public virtual List<AccountStock> SelectAll(DbManager db, ServicePoint sp)
        {
            // The sid parameter carries the service point id here, matching the parameter name
            // used in GetSelectForSp.
            List<AccountStock> result =
                db.SetCommand(GetSelectForSp(db),
                              db.Parameter(db.DataProvider.Convert("sid", ConvertType.NameToCommandParameter).ToString(), sp.Id)).
                    ExecuteList<AccountStock>();

            if (ActiveOnly)
            {
                result = result.Where(a => a.IsActive).ToList();
            }

            SelectExtensions(db, result, sp, ActiveOnly);
            MakeUploads(db, result);
            return result;
        }

        /// <summary>
        /// For a list of three stocks of two extendable types, two queries run, and each stock
        /// whose Id appears in an extension row receives that row's columns.
        /// </summary>
        private void SelectExtensions(DbManager db, ICollection<AccountStock> list, ParentStockBase sa, bool isActive)
        {
            // Records the runtime types already handled so each type is queried only once, whether
            // or not it is extendable.
            var d = new Hashtable();
            var extensions = new Dictionary<int, P>(list.Count);

            // The loop variable casts each element to T, so every element of the list must be a T.
            foreach (T item in list)
            {
                Type itemType = item.GetType();

                if (d.ContainsKey(itemType))
                {
                    continue;
                }

                if (IsExtendable(itemType))
                {
                    var stockName = MapDataDictionary.GetStockName(itemType);

                    var collection = db.SetCommand(
                      GetSelectForSaEx(db, itemType, (int)stockName),
                      db.Parameter(db.DataProvider.Convert("sid", ConvertType.NameToCommandParameter).ToString(), sa.Id)).
                      ExecuteList(itemType).Cast<P>();
                    foreach (P el in collection)
                    {
                        var stockBase = (AccountStockBase)el;
                        // With isActive false every extension row is kept; with true only rows
                        // whose IsActive is set are kept, mirroring the filter applied to the base
                        // rows.
                        if (!isActive || stockBase == null || stockBase.IsActive)
                        {
                            // Dictionary.Add throws if two extension rows share an Id, including
                            // rows from different types.
                            extensions.Add(el.Id, el);
                        }
                    }
                }

                d.Add(item.GetType(), null);
            }

            if (extensions.Count == 0)
            {
                return;
            }

            foreach (T item in list)
            {
                P extension;
                if (extensions.TryGetValue(item.Id, out extension))
                {
                    // MapObjectToObject copies the extension's mapped members onto the base object
                    // in place, so the objects returned to the caller carry the extended data.
                    db.MappingSchema.MapObjectToObject(extension, item);
                }
            }
        }

        /// <summary>
        /// Returns -1 for a null stock. If no row matches the id, FirstOrDefault yields 0 and that
        /// 0 is also written to the stock.
        /// </summary>
        public virtual decimal LoadAmount(DbManager db, AccountStock accountStock)
        {
            if (accountStock == null)
            {
                return -1;
            }

            decimal amount = (db.GetTable<AccountStock>().Where(@_ => @_.Id == accountStock.Id).Select(@_ => @_.Amount)).FirstOrDefault();
            accountStock.Amount = amount;
            return amount;
        }

        public decimal LoadAmount(AccountStock accountStock)
        {
            return this.Exec(LoadAmount, accountStock);
        }

        /// <summary>
        /// The IsActive condition sits behind an SQL line comment, so only owner and stock type
        /// filter in SQL; inactive stocks are removed in memory by the final Where.
        /// </summary>
        protected List<AccountStock> SelectForCheckpointInternal(DbManager db, int superAccountId)
        {
            string cmd = @"SELECT si.* FROM {0} si
					WHERE si.{1} = {2} --AND si.{3}{4}
						AND si.{5} IN (1, 3, 11, 6, 35, 41, 42, 29, 21, 40, 13, 39, 44, 5, 8, 22, 62, 63)";

            string p = db.DataProvider.Convert("ownerId", ConvertType.NameToQueryParameter).ToString();

            cmd = string.Format(cmd,
                          db.DataProvider.Convert("AccountStock", ConvertType.NameToQueryTable),
                          db.DataProvider.Convert("SuperAccountId", ConvertType.NameToQueryField),
                          p,
                          db.DataProvider.Convert("IsActive", ConvertType.NameToQueryField),
                          db.DataProvider.Name == "PostgreSQL" ? string.Empty : " = 1",
                          db.DataProvider.Convert("StockType", ConvertType.NameToQueryField));

            return db.SetCommand(cmd, db.Parameter(p, superAccountId)).ExecuteList<AccountStock>().Where(a => a.IsActive).ToList();
        }

        public List<AccountStock> SelectForCheckpoint(DbManager db, int superAccountId)
        {
            List<AccountStock> result = SelectForCheckpointInternal(db, superAccountId);

            // если количество стоков больше 100, лучше сделать доп действия за один join запрос, чем рассекать среди всех стоков
            if (result.Count > 100)
            {
                SelectExtensions(db, result);
                MakeUploads(db, result);
            }
            else
            {
                foreach (AccountStock stock in result)
                {
                    // Small result sets load each stock's extension and upload one at a time.
                    ISelectExtendable extendedAccess = null;
                    Type stockType = stock.GetType();

                    if (IsExtendable(stockType))
                    {
                        extendedAccess = GetExtendableDataAccessor(stockType);
                        if (extendedAccess != null)
                        {
                            // Fetches the extension row by the stock's own id; the cast to T
                            // throws if the returned object is not a T.
                            T extension = (T)extendedAccess.SelectExtendable(db, stockType, stock.Id);
                            // заливаем данные в сток
                            db.MappingSchema.MapObjectToObject(extension, stock);
                        }
                    }

                    if (IsUploadable(stockType))
                    {
                        DoUpload(db, stock);
                    }
                }
            }

            return result;
        }

        #region Accessor Specific Functions

        /// <summary>
        /// Parameters are read from obj, so they carry its current values. When isAmount is true,
        /// the Amount parameter is replaced by delta, which the generated SQL adds to the stored
        /// column: stored 100 with delta -30 becomes 70.
        /// </summary>
        protected static int TransactionUpdateInternal(DbManager db, object obj, bool isAmount, decimal delta)
        {
            var sqi = QueryHelper.GetSqlQuery(db, obj.GetType(), "TransactionUpdate");

            IDbDataParameter[] dbParams = sqi.GetParameters(db, obj);
            if (isAmount)
            {
                foreach (var param in dbParams)
                {
                    // The converted name matches the one given to AddParameter in
                    // CreateTransactionUpdateSqlText, so only the Amount parameter is replaced.
                    if (param.ParameterName == db.DataProvider.Convert(AmountFieldName, ConvertType.NameToQueryParameter).ToString())
                    {
                        param.Value = delta;
                    }
                }
            }

            return db.SetCommand(sqi.QueryText, dbParams).ExecuteNonQuery();
        }

        public virtual int TransactionUpdate(DbManager db, T a, decimal delta)
        {
            Type aType = a.GetType();
            // A type whose mapper has no Amount member gets no parameter replacement.
            bool isAmount = db.MappingSchema.GetObjectMapper(aType).GetOrdinal(AmountFieldName) >= 0;

            // For extendable types the parent row is updated first with the same delta, then the
            // extension row. Only the extension row's affected-row count is returned.
            if (IsExtendable(aType))
            {
                TransactionUpdateInternal(db, GetParent(db, a), isAmount, delta);
            }

            return TransactionUpdateInternal(db, a, isAmount, delta);
        }

        public int TransactionUpdate(T a, decimal delta)
        {
            return this.Exec(TransactionUpdate, a, delta);
        }

        void IAccountStockAccessor.TransactionUpdate(DbManager db, AccountStock a, decimal delta)
        {
            // Casts to T, so passing a stock of another type throws InvalidCastException.
            TransactionUpdate(db, (T)a, delta);
        }

        void IAccountStockAccessor.TransactionUpdate(AccountStock a, decimal delta)
        {
            TransactionUpdate((T)a, delta);
        }

        #endregion

        #region Overrides

        public override int Insert([NotNull] DbManager db, [NotNull] T newObj)
        {
            // A category is required on insert: either a null reference or an id equal to the
            // schema's null Int32 value is rejected before any database call.
            if (newObj.StockCategory == null || newObj.StockCategory.Id == db.MappingSchema.DefaultInt32NullValue)
            {
                throw new BLToolkit.Data.DataException(string.Format("Для {0} StockCategory не может быть null", newObj.GetType().FullName));
            }
            return base.Insert(db, newObj);
        }

        public override int Update([NotNull] DbManager db, [NotNull] T obj)
        {
            // Same category rule as Insert, enforced before base.Update runs.
            if (obj.StockCategory == null || obj.StockCategory.Id == db.MappingSchema.DefaultInt32NullValue)
            {
                throw new BLToolkit.Data.DataException(string.Format("Для {0} StockCategory не может быть null", obj.GetType().FullName));
            }
            return base.Update(db, obj);
        }

        #endregion

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            // Одиночный сток получает свою категорию так же, как стоки списка (части стока выгружает только base:
            // списочная выгрузка наследника выгрузила бы их второй раз, например детали залога)
            base.DoUploadInternal(db, obj);
            // Wraps the single object in a list so it takes the same category path as list
            // uploads.
            AttachCategories(db, new ArrayList { obj });
        }

        protected override void DoUploadInternal(DbManager db, IList list, Type type)
        {
            // Rejects lists whose element type is not P or derived from it, before anything is
            // uploaded.
            if (!TypeHelper.IsSameOrParent(typeof(P), type))
            {
                throw new ArgumentException("Тип: " + type.FullName + "не унаследован от AccountStock, ICategory");
            }

            base.DoUploadInternal(db, list, type);
            AttachCategories(db, list);
        }

        /// <summary>
        /// Replaces each stock's category reference with the matching object from the category
        /// dictionary, then AcceptChanges so this replacement does not leave the stock marked as
        /// modified.
        /// </summary>
        private void AttachCategories(DbManager db, IList list)
        {
            Dictionary<int, Category> categories = _categoryAccessor.SelectDictionary(db);

            foreach (P stock in list)
            {
                Category category;

                if (!categories.TryGetValue(stock.StockCategory.Id, out category))
                {
                    // это случается, когда список категорий был закэширован до создания категорий новых
                    // чтобы всё работало -> перезагружаем категории в сессии в memCached
                    CacheAspect.ClearCache(typeof(CategoryAccessor));

                    // Only one reload is attempted. If the id is still missing, the indexer below
                    // throws KeyNotFoundException.
                    categories = _categoryAccessor.SelectDictionary(db);

                    category = categories[stock.StockCategory.Id];
                }
                stock.StockCategory = category;
                stock.AcceptChanges();
            }
        }

        #region Nested classes

        /// <summary>
        /// A single static instance exposes SqlQueryBase's protected query-building members through
        /// static wrappers.
        /// </summary>
        public class QueryHelper : SqlQueryBase
        {
            private static QueryHelper _instance;

            static QueryHelper()
            {
                _instance = new QueryHelper();
            }

            public static string GetKey(DbManager db, Type t)
            {
                // Takes only the first key field, so composite keys yield just their first column.
                return _instance.GetKeyFieldList(db, t)[0].Name;
            }

            public static SqlQueryInfo GetSqlQuery(DbManager db, Type type, string actionName)
            {
                return _instance.GetSqlQueryInfo(db, type, actionName);
            }

            protected override SqlQueryInfo CreateSqlText(DbManager db, Type type, string actionName)
            {
                // Only the TransactionUpdate action gets custom SQL; every other action falls back
                // to the base generator.
                if (actionName == "TransactionUpdate")
                {
                    return CreateTransactionUpdateSqlText(db, type);
                }
                return base.CreateSqlText(db, type, actionName);
            }

            private SqlQueryInfo CreateTransactionUpdateSqlText(DbManager db, Type type)
            {
                TypeExtension typeExt = TypeExtension.GetTypeExtension(type, Extensions);
                ObjectMapper om = db.MappingSchema.GetObjectMapper(type);

                var sb = new StringBuilder();
                var sqi = new SqlQueryInfo(om);

                MetadataProviderBase mp = MappingSchema.MetadataProvider;

                sb.AppendFormat("UPDATE\n\t{0}\nSET\n",
                           db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));

                bool isLinked = LinkedAttribute.IsLinked(type);

                // A field is skipped when it is non-updatable on update or marked to be skipped on
                // transaction update. A primary key field is skipped too, unless the type is
                // linked and the field's type is SuperAccount or derived from it.
                foreach (MemberMapper mm in GetFieldList(om))
                {
                    bool isExists;
                    var nonUpdateAttr = mp.GetNonUpdatableAttribute(type, typeExt, mm.MapMemberInfo.MemberAccessor,
                                                                    out isExists);

                    if (nonUpdateAttr != null && isExists && nonUpdateAttr.OnUpdate)
                    {
                        continue;
                    }
                    var transactionExNonUpdAttr = nonUpdateAttr as NonUpdatableExAttribute;
                    if (transactionExNonUpdAttr != null && transactionExNonUpdAttr.OnTransactionUpdate)
                    {
                        continue;
                    }

                    MemberAccessor ma = mm.MapMemberInfo.ComplexMemberAccessor ?? mm.MapMemberInfo.MemberAccessor;

                    mp.GetPrimaryKeyOrder(type, typeExt, ma, out isExists);

                    if (isExists)
                    {
                        bool isNotId = true;

                        if (isLinked)
                        {
                            if (TypeHelper.IsSameOrParent(typeof(SuperAccount), mm.MemberAccessor.Type))
                            {
                                isNotId = false;
                            }
                        }

                        if (isNotId) continue;
                    }

                    SqlQueryParameterInfo param = sqi.AddParameter(db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryParameter).ToString(), mm.Name);

                    // Amount is written as an increment of itself rather than a plain assignment,
                    // so its parameter acts as a delta.
                    if (param.FieldName == AmountFieldName)
                    {
                        // Уменьшить во время трансакции
                        sb.AppendFormat("\t{0} = {0} + {1},\n", db.DataProvider.Convert(param.FieldName, ConvertType.NameToQueryField), param.ParameterName);
                    }
                    else
                    {
                        sb.AppendFormat("\t{0} = {1},\n", db.DataProvider.Convert(param.FieldName, ConvertType.NameToQueryField), param.ParameterName);
                    }
                }
                // Each SET line ends in ",\n"; this removes only the last comma and keeps the
                // newline before the WHERE clause. For example, "\tName = @Name,\n" becomes
                // "\tName = @Name\n".
                sb.Remove(sb.Length - 2, 1);

                AddWherePK(db, sqi, sb, -1);
                sqi.QueryText = sb.ToString();
                return sqi;
            }
        }
        #endregion
    }

    /// <summary>
    /// Closes CategoryAccessorBase over Category. It is abstract and is instantiated through
    /// StockDataAccess.CreateInstance, as done for _categoryAccessor.
    /// </summary>
    public abstract class CategoryAccessor :
        CategoryAccessorBase<Category, Category, CategoryAccessor>
    {
    }
}
