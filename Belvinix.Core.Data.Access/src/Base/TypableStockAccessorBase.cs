namespace Belvinix.Core.Data.Access.Base
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.Collections;

    using BLToolkit.Reflection;
    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;
    using BLToolkit.Data;
    using BLToolkit.Data.DataProvider;
    using BLToolkit.Aspects;
    using BLToolkit.Data.Linq;
    using BLToolkit.EditableObjects;
    using BLToolkit.TypeBuilder;

    using Belvinix.Common;
    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Accounting;

    /// <summary>
    /// Базовый класс для работы с объектами комбинирочванного типа.
    /// </summary>
    /// <typeparam name="T">Фактический тип объекта (дочерний класс).</typeparam>
    /// <typeparam name="P">Основной тип объекта (из его наследников выводится индексация).</typeparam>
    /// <typeparam name="A">Аксессор типа P.</typeparam>
    public abstract class TypableStockAccessorBase<T, P, A> : StockDataAccess<T, A>, ISelectExtendable, IDoUpload
        where T : P
        where P : TypableStockBase
        where A : TypableStockAccessorBase<T, P, A>
    {
        #region Внутренние структуры

        /// <summary>
        /// Специализированный класс построения склада для SQL-запросов.
        /// </summary>
        protected class TypableStockSqlQuery : SqlQueryEx
        {
            /// <summary>
            /// Only the three action names below get custom SQL. "SelectByKey" is routed with
            /// "SelectByKeyBase", so a plain key lookup on this query builder uses the same text.
            /// Every other action falls through to the base builder.
            /// </summary>
            protected override SqlQueryInfo CreateSqlText(DbManager db, Type type, string actionName)
            {
                switch (actionName)
                {
                    // Правило для выборки всех основных элементов комбинбированного объекта: исключить плоские разделы плана счетов.
                    case "SelectAllBase":
                        {
                            return GetSelectAllBaseSqlText(db, type);
                        }
                    // Правило для выборки конкретного объекта: исключить плоские разделы плана счетов.
                    case "SelectByKeyBase":
                    case "SelectByKey":
                        {
                            return GetSelectByKeyBaseSqlText(db, type);
                        }
                    // Правило для фильтрации объектов в основной таблице.
                    case "SelectAllOfType":
                        {
                            return GetSelectAllOfTypeSqlText(db, type);
                        }
                }
                return base.CreateSqlText(db, type, actionName);
            }

            private SqlQueryInfo GetSelectAllOfTypeSqlText(DbManager db, Type type)
            {
                // The mapper of the requested type drives both the table name and the StockType
                // member. The type must therefore map a StockType field, or the indexer on the
                // next lines fails.
                SqlQueryInfo result = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
                StringBuilder currentSb = new StringBuilder();

                currentSb.AppendFormat("SELECT * FROM\n\t{0}\n",
                    db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable)
                );

                currentSb.Append("WHERE\n");
                // The "_W" suffix keeps the filter parameter's name apart from any parameter that
                // the base builder generates for the same field.
                MemberMapper parameterMm = result.ObjectMapper["StockType", true];
                // At run time the single value passed to GetParameters becomes this StockType
                // parameter. Callers pass a stock name, such as the result of
                // MapDictionary.GetStockName.
                SqlQueryParameterInfo parameterInfo = result.AddParameter(db.DataProvider.Convert(parameterMm.Name + "_W", ConvertType.NameToQueryParameter).ToString(), parameterMm.Name);

                currentSb.AppendFormat("\t{0} = {1}\n",
                    db.DataProvider.Convert(parameterInfo.FieldName, ConvertType.NameToQueryField),
                    parameterInfo.ParameterName);

                result.QueryText = currentSb.ToString();
                return result;
            }

            private SqlQueryInfo GetSelectByKeyBaseSqlText(DbManager db, Type type)
            {
                SqlQueryInfo result = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("SELECT * FROM\n\t{0}\n",
                    db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable)
                );

                // A -1 passed to AddWherePK is the base builder's own argument. The WHERE clause
                // comes entirely from the primary key of the mapped type, so the caller's key
                // values must match its key members in count and order.
                AddWherePK(db, result, sb, -1);

                result.QueryText = sb.ToString();
                return result;
            }

            private SqlQueryInfo GetSelectAllBaseSqlText(DbManager db, Type type)
            {
                SqlQueryInfo result = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));

                // This rule excludes one fixed StockType value from every "SelectAllBase" result.
                // Any caller of SelectAll on this builder never sees rows of that type.
                result.QueryText =
                    "SELECT * FROM " +
                    db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable) +
                    " WHERE StockType != 36";

                return result;
            }

            protected override SqlQueryInfo CreateSelectByForeignKeySqlText(DbManager db, Type type, Type top)
            {
                ObjectMapper mapper = db.MappingSchema.GetObjectMapper(type);
                StringBuilder sb = new StringBuilder();

                SqlQueryInfo sqlInfo = new SqlQueryInfo(mapper);

                sb.Append("SELECT\n");
                // Only the columns of the requested table are selected (table.*). Columns from the
                // joined parent table therefore cannot overwrite same-named fields when the rows
                // are mapped.
                sb.AppendFormat("\t{0}.*\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));
                sb.AppendFormat("FROM\n\t{0}\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));

                // The join to the table of "top" must come before the foreign-key WHERE clause,
                // because the WHERE clause references the joined table.
                AddInnerJoin(sb, db, type, top);
                AddWhereFK(db, sqlInfo, sb, sqlInfo.ObjectType, top);

                sqlInfo.QueryText = sb.ToString();

                return sqlInfo;
            }

            public override List<OT> SelectAll<OT>(DbManager db)
            {
                // This override uses "SelectAllBase" in place of the base builder's plain
                // select-all, so the hard-coded StockType exclusion applies to every list load
                // through this builder.
                SqlQueryInfo sqlInfo = GetSqlQueryInfo(db, typeof(OT), "SelectAllBase");
                return db.SetCommand(sqlInfo.QueryText).ExecuteList<OT>();
            }

            public override L SelectAll<L, OT>(DbManager db, L list)
            {
                SqlQueryInfo sqlInfo = GetSqlQueryInfo(db, typeof(OT), "SelectAllBase");
                return db.SetCommand(sqlInfo.QueryText).ExecuteList<L, OT>(list);
            }

            public override object SelectByKey(DbManager db, Type type, params object[] keys)
            {
                SqlQueryInfo sqlInfo = GetSqlQueryInfo(db, type, "SelectByKeyBase");
                return db.SetCommand(sqlInfo.QueryText, sqlInfo.GetParameters(db, keys)).ExecuteObject(type);
            }

            public virtual L SelectAll<L, OT>(DbManager db, L list, Common.StockName type)
                where L : IList<OT>
            {
                SqlQueryInfo sqlInfo = GetSqlQueryInfo(db, typeof(T), "SelectAllOfType");
                return db.SetCommand(sqlInfo.QueryText, sqlInfo.GetParameters(db, type)).ExecuteList<L, OT>(list);
            }

            public virtual L SelectAll<L, OT>(DbManager db, Common.StockName type)
                where L : IList<OT>, new()
            {
                return SelectAll<L, OT>(db, new L(), type);
            }

            public virtual List<OT> SelectAllOfType<OT>(DbManager db)
            {
                Type type = typeof(OT);
                SqlQueryInfo sqlInfo = GetSqlQueryInfo(db, type, "SelectAllOfType");
                // The filter value comes from the runtime type OT through MapDictionary, so only
                // rows whose StockType matches that type are returned.
                return db.SetCommand(sqlInfo.QueryText, sqlInfo.GetParameters(db, MapDictionary.GetStockName(type))).ExecuteList<OT>();
            }
        }

        #endregion

        #region Расширяемые (наследуемые) объекты

        /// <summary>
        /// Кэш (словарь) составных типов.
        /// Братная реализация, т.к. выборка кэша происходит на каждое обращение к БД, что отражается на её производительности.
        /// Пара <Тип, Значение>.
        /// Составной тип - элемент, используемый при произведении взаимных зачетов.
        /// </summary>
        protected static Dictionary<Type, bool> _extendable = new Dictionary<Type, bool>();

        /// <summary>
        /// Проверка объекта на составной тип.
        /// </summary>
        /// <param name="type">Проверяемый тип.</param>
        /// <returns>true - составной тип, иначе - false.</returns>
        protected static bool IsExtendable(Type type)
        {
            bool value;
            // Быстрая проверка - получить тип из кэша составных типов и вернуть корректное значение.
            lock (_extendable)
            if (_extendable.TryGetValue(type, out value))
            {
                return value;
            }
            // Делаем критическую секцию.
            lock (_extendable)
            {
                // Повторная проверка, т.к. условие операции "Проверить и добавить элемент" 
                // - не является атомарным. Из-за того, что критическая секция внутри оператора if, 
                // обращение к ресурсу может быть в любой момент.
                if (_extendable.TryGetValue(type, out value))
                {
                    return value;
                }
                // The result is cached even when it is false. A type without ExtendableAttribute
                // is inspected once and then answered from the dictionary.
                value = TypeHelper.GetFirstAttribute<ExtendableAttribute>(type) != null;
                _extendable.Add(type, value);
            }
            return value;
        }

        /// <summary>
        /// Загрузчик элементов объекта из базы данных.
        /// </summary>
        private static readonly Dictionary<Type, Type> _extensionLoader = new Dictionary<Type, Type>();

        /// <summary>
        /// Разделяемый объект синхронизации потоков.
        /// </summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Получить специальный загрузчик расширений. Загрузчик определяется, как загрузчик наследуемых объектов.
        /// </summary>
        /// <param name="type">Тип, который ищем.</param>
        /// <returns>Загрузчик.</returns>
        protected static ISelectExtendable GetExtendableDataAccessor(Type type)
        {
            Type acType;
            // A null accessor type is cached too. Types whose accessor does not implement
            // ISelectExtendable skip the MapDictionary lookup on later calls and always yield
            // null.
            bool found;
            lock (_syncRoot) found = _extensionLoader.TryGetValue(type, out acType);
            if (!found)
            {
                lock (_syncRoot)
                {
                    if (!_extensionLoader.TryGetValue(type, out acType))
                    {
                        // Даем шанс провайдеру ответить на запрос - настоящий ли это загрузчик. Потому, 
                        // что внутри загрузчика может быть ужё поиск по типах, чего требуется избежать.
                        Type ac = MapDictionary.AccessorType(type);
                        if (ac == null)
                        {
                            // This exception is thrown before anything is cached, so each later call for
                            // the same type looks the accessor up again and throws again.
                            throw new InvalidOperationException("Не задан акссессор для: " + type.FullName);
                        }
                        if (TypeHelper.IsSameOrParent(typeof(ISelectExtendable), ac))
                        {
                            acType = ac;
                        }
                        else
                        {
                            acType = null;
                        }
                        _extensionLoader.Add(type, acType);
                    }
                }
            }
            if (acType != null)
            {
                // A new accessor instance is created on every call; only the accessor type is
                // cached.
                return (ISelectExtendable)DataAccessor.CreateInstance(acType);
            }
            return null;
        }
        #endregion

        #region Выгружаемые объекты

        /// <summary>
        /// Кэш (словарь) типов, которые могут быть выгружены.
        /// Братная реализация, т.к. выборка кэша происходит на каждое обращение к БД, что отражается на её производительности.
        /// Пара <Тип, Значение>.
        /// Тип - элемент, который может иметь подчиненные (выгружаемые) элементы.
        /// </summary>
        protected static Dictionary<Type, bool> _uploadable = new Dictionary<Type, bool>();

        /// <summary>
        /// Проверка объекта на тип, допускающий выгрузку.
        /// </summary>
        /// <param name="type">Проверяемый тип.</param>
        /// <returns>true - объект допускает выгрузку, иначе - false.</returns>
        protected static bool IsUploadable(Type type)
        {
            bool value;
            // Быстрая проверка - получить тип из кэша типов и вернуть корректное значение.
            lock (_uploadable)
            if (_uploadable.TryGetValue(type, out value))
            {
                return value;
            }
            // Делаем критическую секцию.
            lock (_uploadable)
            {
                // Повторная проверка, т.к. условие операции "Проверить и добавить элемент" 
                // - не является атомарным. Из-за того, что критическая секция внутри оператора if, 
                // обращение к ресурсу может быть в любой момент.
                if (_uploadable.TryGetValue(type, out value))
                {
                    return value;
                }
                // As with extendable types, a false result is cached so the attribute is read once
                // per type.
                value = TypeHelper.GetFirstAttribute<UploadableAttribute>(type) != null;
                _uploadable.Add(type, value);
                // Проверим, существует ли аксессор?
                if (value)
                {
                    // The uploader is resolved eagerly while the lock is held, so a type marked
                    // uploadable without a registered accessor surfaces as an exception the first
                    // time it is checked.
                    GetUploader(type);
                }
            }
            return value;
        }
        /// <summary>
        /// Загрузчик элементов объекта из базы данных.
        /// </summary>
        private static readonly Dictionary<Type, Type> _uploaders = new Dictionary<Type, Type>();

        /// <summary>
        /// Получить специальный загрузчик выгружаемых объектов. Загрузчик определяется, как загрузчик выгружаемых объектов.
        /// </summary>
        /// <param name="type">Тип, который ищем.</param>
        /// <returns>Загрузчик.</returns>
        protected static IDoUpload GetUploader(Type type)
        {
            Type acType;
            bool found;
            lock (_syncRoot) found = _uploaders.TryGetValue(type, out acType);
            if (!found)
            {
                lock (_syncRoot)
                {
                    // This second lookup inside the lock stops two threads from both calling Add
                    // for the same type, which would make Dictionary.Add throw on a duplicate key.
                    if (!_uploaders.TryGetValue(type, out acType))
                    {
                        // Даем шанс провайдеру ответить на запрос - настоящий ли это загрузчик. Потому, 
                        // что внутри загрузчика может быть ужё поиск по типах, чего требуется избежать.
                        Type ac = MapDictionary.AccessorType(type);
                        if (ac == null)
                        {
                            throw new InvalidOperationException("Не задан акссессор для: " + type.FullName);
                        }
                        // если тип аксессора выгрузчика (он реализует интерфейс). 
                        // аксессор может быть обычный - загружает только данные и реализовывать интерфейс не будет
                        if (TypeHelper.IsSameOrParent(typeof(IDoUpload), ac))
                        {
                            acType = ac;
                        }
                        else
                        {
                            acType = null;
                        }
                        _uploaders.Add(type, acType);
                    }
                }
            }
            if (acType != null)
            {
                // A fresh uploader instance is created on every call; only its type is cached.
                return (IDoUpload)DataAccessor.CreateInstance(acType);
            }
            return null;
        }
        #endregion

        #region Timable

        /// <summary>
        /// Аксессор расписаний.
        /// </summary>
        private static TimingScheduleAccessor _timingScheduleAccessor = DataAccessor<TimingSchedule, TimingScheduleAccessor>.CreateInstance();

        /// <summary>
        /// Специализированный класс построения склада для SQL-запросов.
        /// </summary>
        protected TypableStockSqlQuery _typableQuery = new TypableStockSqlQuery();

        #endregion

        #region C U D

        /// <summary>
        /// Получить основную часть объекта.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Расширенный объект. Не может быть равен null.</param>
        /// <returns>Основная часть объекта.</returns>
        protected P GetParent(DbManager db, T obj)
        {
            // A plain P instance receives the mapped fields of obj. Update and delete of the base
            // table then run against P's mapping and leave the extension's own columns alone.
            P parent = TypeAccessor<P>.CreateInstance();
            db.MappingSchema.MapObjectToObject(obj, parent);
            return parent;
        }

        /// <summary>
        /// Добавление объекта.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="newObj">Новый объект. Не может быть равен null.</param>
        /// <returns>Сообщение об ошибке.</returns>
        public override int Insert([NotNull] DbManager db, [NotNull] T newObj)
        {
            // Inside the transaction, any failure in the base insert, extension insert or schedule
            // inserts rolls back all of them together.
            return this.InternalTransaction(db, () =>
            {
                int rows;
                try
                {
                    // NB: Вставка объектов в ветке приведена как есть. Здесь нет преднамеренной утечки данных. 
                    // Вставка объектов в ветке заложена архитектурно, как возможность. 
                    // Работа со вставкой будет происходить под конкретные нужды и под конкретные объекты.
                    rows = InsertInternal(db, newObj);
                    // Changes are accepted only after every insert has succeeded, so a failed
                    // insert leaves the object still marked as modified.
                    newObj.AcceptChanges();
                }
                catch
                {
                    // The Id may already hold the global ID taken from the database. Resetting it
                    // to 0 keeps a rolled-back object from looking persisted.
                    newObj.Id = 0;
                    throw;
                }
                return rows;
            });
        }

        /// <summary>
        /// Вставка объекта.
        /// Вставка объекта специфична и зависит от наличия связанных объектов. 
        /// Перегрузка метода должна обязательно учесть этот момент.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="newObj">Новый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected virtual int InsertInternal(DbManager db, T newObj)
        {
            int rows;
            // Получить тип объекта, и выполнить вставку в таблицу объектов.
            if (IsExtendable(newObj.GetType()))
            {
                P parent = GetParent(db, newObj);
                // Получить глобальный ID объекта (из БД).
                // NB: операции не атомарны, поэтому здесь необходимо использовать транзакцию.
                rows = GlobalIdQuery.Insert(db, parent);
                // Прием глобального ID.
                newObj.Id = parent.Id;
                // Создание вспомогательной записи.
                InsertExtendable(db, newObj);
            }
            else
            {
                rows = base.Insert(db, newObj);
            }
            // The check uses the static T, not the runtime type. Schedules are saved only when the
            // accessor's own type is ITimeable.
            if (TypeHelper.IsSameOrParent(typeof(ITimeable), typeof(T)))
            {
                // Сохраним расписание каждого элемента.
                foreach (TimingSchedule s in ((ITimeable)newObj).Schedule)
                {
                    // Индексируем расписания потому, что при создании объекта еще не известен идентификатор объекта.
                    s.TargetId = newObj.Id;
                    // TargetId and TargetType together identify the owner. Delete and Select on
                    // the schedule accessor use this same pair.
                    s.TargetType = newObj.StockType;
                    _timingScheduleAccessor.Insert(db, s);
                }
            }
            return rows;
        }

        /// <summary>
        /// Вставка записи в расширяемую (наследуемую) таблицу.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="newObj">Новый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected int InsertExtendable(DbManager db, T newObj)
        {
            return _typableQuery.Insert(db, newObj);
        }
        /// <summary>
        /// Изменение объекта.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Новый объект. Не может быть равен null.</param>
        /// <returns>Сообщение об ошибке.</returns>
        public override int Update([NotNull] DbManager db, [NotNull] T obj)
        {
            return this.InternalTransaction(db, () =>
            {
                // The extension row and the schedules are updated in the same transaction as the
                // base row.
                int rows = UpdateInternal(db, obj);
                obj.AcceptChanges();
                return rows;
            });
        }

        /// <summary>
        /// Обновление объекта.
        /// Обновление объекта специфично и зависит от наличия связанных объектов. 
        /// Изменение комплексного (разносоставного) объекта всегда состоит из изменения 
        /// последовательности связанных между собой таблиц (родительские сущности, иерархии параметров).
        /// Перегрузка метода должна обязательно учесть этот момент.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Новый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected virtual int UpdateInternal(DbManager db, T obj)
        {
            int rows;
            // Получить тип объекта, и выполнить обновление таблицы объектов.    
            if (IsExtendable(obj.GetType()))
            {
                // The rows count comes from the base-table update only. The extension update's
                // count is discarded.
                rows = _typableQuery.Update(db, GetParent(db, obj));
                UpdateExtendable(db, obj);
            }
            else
            {
                rows = base.Update(db, obj);
            }
            if (TypeHelper.IsSameOrParent(typeof(ITimeable), typeof(T)))
            {
                // Сохраним расписание каждого элемента.
                foreach (TimingSchedule s in ((ITimeable)obj).Schedule)
                {
                    // Индексируем расписания потому, что при создании объекта еще не известен идентификатор элемента.
                    s.TargetId = obj.Id;
                    s.TargetType = obj.StockType;
                    // Schedules added since the last load have no row yet, so they are inserted;
                    // existing schedules are updated. Schedules removed from the collection are
                    // not deleted here.
                    if (s.IsNotCommitted)
                    {
                        _timingScheduleAccessor.Insert(db, s);
                    }
                    else
                    {
                        _timingScheduleAccessor.Update(db, s);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Обновление записи в расширяемой (наследуемой) таблице.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Обновляемый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected int UpdateExtendable(DbManager db, T obj)
        {
            return _typableQuery.Update(db, obj);
        }

        /// <summary>
        /// Удаление объекта.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Новый объект. Не может быть равен null.</param>
        /// <returns>Сообщение об ошибке.</returns>
        public override int Delete([NotNull] DbManager db, [NotNull] T obj)
        {
            return this.InternalTransaction(db, () =>
            {
                return DeleteInternal(db, obj);
            });
        }

        /// <summary>
        /// Удаление объекта.
        /// Удаление объекта специфично и зависит от наличия связанных объектов. 
        /// Перегрузка метода должна обязательно учесть этот момент.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Удаляемый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected virtual int DeleteInternal(DbManager db, T obj)
        {
            int rows;
            if (IsExtendable(obj.GetType()))
            {
                // Вспомогательная запись обязательно должна быть удалена первой, т.к. 
                // она содержит внешний ключ, по которому можно идентифицировать индексированную вспомогательную запись.
                DeleteExtendable(db, obj);
                // The base row is deleted after the extension row. The returned count is the
                // base-table count.
                rows = _typableQuery.Delete(db, GetParent(db, obj));
            }
            else
            {
                rows = base.Delete(db, obj);
            }
            if (TypeHelper.IsSameOrParent(typeof(ITimeable), typeof(T)))
            {
                // Удаляем все связи.
                _timingScheduleAccessor.Delete(db, obj.Id, obj.StockType);
            }
            return rows;
        }

        /// <summary>
        /// Удаление записи из расширяемой (наследуемой) таблицы.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Удаляемый расширенный объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected int DeleteExtendable(DbManager db, T obj)
        {
            return _typableQuery.Delete(db, obj);
        }
        #endregion

        #region Select

        /// <summary>Выборка объекта по идентификатору.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="id">Идентификатор объекта.</param>
        /// <returns>Выбранный объект. Не может быть равен null.</returns>
        public override T SelectByKey(DbManager db, int id)
        {
            ISelectExtendable loader = null;
            // Only types marked extendable look for a separate loader. Otherwise this accessor
            // loads the object itself.
            if (IsExtendable(typeof(T)))
            {
                // Получить дополнительный загрузчик расширений, т.к. внутри данного объекта реализована заглушка для фабрики типов.
                loader = GetExtendableDataAccessor(typeof(T));
            }
            T foo;
            // A loader of this accessor's own class is not called back. Doing so would route the
            // call through SelectExtendable into this method's path again instead of straight to
            // SelectExtendableInternal.
            if (loader != null && loader.GetType() != this.GetType())
            {
                foo = (T)loader.SelectExtendable(db, typeof(T), id);
            }
            else
            {
                foo = (T)SelectExtendableInternal(db, typeof(T), id);
            }
            // A missing row yields null, and then no upload is attempted.
            if (foo != null && IsUploadable(foo.GetType()))
            {
                DoUpload(db, foo);
            }
            return foo;
        }

        /// <summary>Выборка всех объектов.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        public override List<T> SelectAll(DbManager db)
        {
            // When T is the base type, all base rows are loaded and then completed from each
            // extension table. For a derived T, only rows of T's StockType are read.
            if (typeof(T) == typeof(P))
            {
                List<T> list = _typableQuery.SelectAll<T>(db);
                SelectExtensions(db, list);
                MakeUploads(db, list);
                return list;
            }
            return this.SelectAllOfType<T>(db);
        }

        /// <summary>Выборка всех объектов.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <typeparam name="TP">Тип выборки.</typeparam>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        public virtual List<TP> SelectAll<TP>(DbManager db)
            where TP : P
        {
            // TP only fixes the element type of the list. The SQL is still the "SelectAllBase"
            // text, so rows of every StockType except the excluded one are returned.
            List<TP> list = _typableQuery.SelectAll<TP>(db);
            SelectExtensions(db, list);
            MakeUploads(db, list);
            return list;
        }

        /// <summary>Выборка всех объектов.</summary>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        public List<TP> SelectAll<TP>()
            where TP : P
        {
            // The variant without a DbManager hands the db-taking overload to Exec.
            return this.Exec<List<TP>>(this.SelectAll<TP>);
        }

        /// <summary>
        /// Выборка всех объектов определенного типа.
        /// </summary>
        /// <typeparam name="TP">Тип выборки.</typeparam>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <returns>Выбранные объекты.</returns>
        public virtual List<TP> SelectAllOfType<TP>(DbManager db)
        {
            List<TP> list = _typableQuery.SelectAllOfType<TP>(db);
            SelectExtensions(db, list);
            MakeUploads(db, list);
            return list;
        }

        /// <summary>
        /// Выборка всех объектов определенного типа.
        /// </summary>
        /// <typeparam name="TP">Тип выборки.</typeparam>
        /// <returns>Выбранные объекты.</returns>
        public List<TP> SelectAllOfType<TP>()
        {
            return this.Exec<List<TP>>(this.SelectAllOfType<TP>);
        }

        /// <summary>Дополнение краткой выборки.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="list">Коллекция объектов в которой необходимо заменить части.</param>
        protected void SelectExtensions(DbManager db, IList list)
        {
            // "h" records runtime types already visited. "tables" records accessor types already
            // queried, so each extension table is read at most once per call.
            Hashtable h = new Hashtable();
            Hashtable tables = new Hashtable();
            // This accessor's own type is seeded in advance. Types served by this same accessor do
            // not trigger a second select of their own table.
            tables.Add(TypeFactory.GetType(this.GetType()), null);
            Dictionary<int, P> dictionary = new Dictionary<int, P>(list.Count);
            // 1. Обойти выборку
            foreach (P parent in list)
            {
                Type type = parent.GetType();
                // Every element's runtime type must have a registered accessor. Otherwise the
                // whole load fails with InvalidOperationException.
                Type accessor = MapDictionary.AccessorType(type);
                if (accessor == null)
                {
                    throw new InvalidOperationException("Не задан аксессор для: " + type.Name);
                }

                if (!h.ContainsKey(type)
                    && !tables.ContainsKey(TypeFactory.GetType(accessor)))
                {
                    tables.Add(TypeFactory.GetType(accessor), null);
                    if (IsExtendable(type))
                    {
                        // All rows of the extension type are read here, not only those matching
                        // the list. The join back to the list is done by Id below.
                        IList children = SelectExtendable(db, type);
                        foreach (P dst in children)
                        {
                            // В этом случае, хэш кэш равен id - нет разернутых ссылок для join, т.к. 
                            // наследование объектов - однотабличное.
                            dictionary.Add(dst.Id, dst);
                        }
                    }
                    h.Add(parent.GetType(), null);
                }
            }
            // 2. Обойти выборку.
            if (dictionary.Count == 0)
            {
                return;
            }

            foreach (P parent in list)
            {
                P child;
                if (dictionary.TryGetValue(parent.Id, out child))
                {
                    // Extension fields are copied onto the existing list element, so the list
                    // keeps its original object references.
                    db.MappingSchema.MapObjectToObject(child, parent);
                }
            }
        }

        /// <summary>
        /// Выгрузка объектов (выборка без агрегирующих объектов).
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="list">Коллекция объектов в которой необходимо заменить части. Не может быть равен null.</param>
        protected void MakeUploads(DbManager db, IList list)
        {
            // используем (будем использовать) элементы и для сборки и разборки.
            Dictionary<Type, List<object>> uploads = new Dictionary<Type, List<object>>();
            // Elements are grouped by exact runtime type. One uploader call then handles all
            // objects of that type instead of one call per object.
            foreach (P parent in list)
            {
                //проверить, выгружаемый ли он
                Type type = parent.GetType();
                if (IsUploadable(type))
                {
                    // проверяем есть ли коллекция с объектами такого типа
                    // если не была - создадим ее
                    List<object> lst;
                    if (!uploads.TryGetValue(type, out lst))
                    {
                        lst = new List<object>();
                        uploads.Add(type, lst);
                    }
                    // добавим текущий объект в коллекцию
                    lst.Add(parent);
                }
            }
            // выгружаем каждую из найденных на предыдущем шаге коллекций
            if (DataAccessConfig.UseParallelUpload)
            {
                // В параллельном режиме каждый поток использует индивидуальное подключение к БД, т.к. в потоках невозможно 
                // использовать одно общее.
                uploads.AsParallel().ForAll(e =>
                {
                    using (DbManager current = new DbManager(db.ConfigurationString))
                    {
                        DoUpload(current, e.Value, e.Key);
                    }
                });
            }
            else
            {
                foreach (var pair in uploads)
                {
                    // In sequential mode every group shares the caller's db and its transaction.
                    DoUpload(db, pair.Value, pair.Key);
                }
            }
        }
        #region Общие методы

        /// <summary>Выборка расширений.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="type">Тип расширения. Не может быть равен null.</param>
        /// <param name="top">Кончаемый тип.</param>
        /// <param name="keys">Ключи - параметры отбора. Не может быть равен null. Если keys равен type, происходит выборка всех объектов указанного типа.</param>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        public virtual IList SelectExtendable(DbManager db, Type type, Type top, params object[] keys)
        {
            // Получить дополнительный загрузчик расширений, т.к. внутри данной сущности реализована
            // заглушка для фабрики загрузчиков.
            ISelectExtendable sel = GetExtendableDataAccessor(type);
            // Without a registered extendable loader, the rows are read by this accessor directly.
            if (sel == null)
            {
                return SelectExtendableInternal(db, type, top, keys);
            }
            return sel.SelectExtendable(db, type, top, keys);
        }

        /// <summary>Выборка расширений.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="type">Тип расширения. Не может быть равен null.</param>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        public virtual IList SelectExtendable(DbManager db, Type type)
        {
            // Получить дополнительный загрузчик расширений, т.к. внутри данной сущности реализована
            // заглушка для фабрики загрузчиков.
            ISelectExtendable sel = GetExtendableDataAccessor(type);
            // Delegating to a loader of the same class would loop back into this method, so that
            // case is handled locally.
            if (sel == null || sel.GetType() == this.GetType())
            {
                return SelectExtendableInternal(db, type, null, null);
            }
            return sel.SelectExtendable(db, type);
        }

        /// <summary>Выборка расширений.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="type">Тип расширения. Не может быть равен null.</param>
        /// <param name="keys">Ключи - параметры отбора. Не может быть равен null. Если keys равен type, происходит выборка всех объектов указанного типа.</param>
        /// <returns>Выбранный объект.</returns>
        public virtual object SelectExtendable(DbManager db, Type type, params object[] keys)
        {
            // Получить дополнительный загрузчик расширений, т.к. внутри данной сущности реализована
            // заглушка для фабрики загрузчиков.
            ISelectExtendable sel = GetExtendableDataAccessor(type);
            if (sel == null || sel.GetType() == this.GetType())
            {
                return SelectExtendableInternal(db, type, keys);
            }
            return sel.SelectExtendable(db, type, keys);
        }

        /// <summary>Выборка расширений.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="type">Тип расширения. Не может быть равен null.</param>
        /// <param name="keys">Ключи - параметры отбора. Не может быть равен null. Если keys равен type, происходит выборка всех объектов указанного типа.</param>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        protected virtual IList SelectExtendableInternal(DbManager db, Type type, Type top, params object[] keys)
        {
            // Without a distinct "top" type or without keys, every row of the type is returned.
            if (top == null || type == top || keys == null || keys.Length == 0)
            {
                return _typableQuery.SelectAll(db, type);
            }
            // With a distinct "top" and keys, rows are selected through the join to "top" by
            // foreign key.
            if (top != null && type != top && keys != null && keys.Length != 0)
            {
                return _typableQuery.SelectByForeignKey(db, type, top, keys);
            }
            object value = _typableQuery.SelectByKey(db, type, keys);
            ArrayList list = new ArrayList() { value };
            return list;
        }

        /// <summary>Выборка расширений.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="type">Тип расширения. Не может быть равен null.</param>
        /// <param name="keys">Ключи - параметры отбора. Не может быть равен null. Если keys равен type, происходит выборка всех объектов указанного типа.</param>
        /// <returns>Выбранные объекты. Не может быть равен null.</returns>
        protected virtual object SelectExtendableInternal(DbManager db, Type type, params object[] keys)
        {
            return _typableQuery.SelectByKey(db, type, keys);
        }

        #endregion

        #region DoUpload
        /// <summary>Выгрузка объектов определенного типа (одиночной).</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Объект. Не может быть равен null.</param>
        public virtual void DoUpload(DbManager db, object obj)
        {
            if (obj == null)
            {
                return;
            }
            IDoUpload up = GetUploader(obj.GetType());
            // The same-class check prevents endless recursion between DoUpload and the uploader's
            // DoUpload.
            if (up == null || up.GetType() == this.GetType())
            {
                DoUploadInternal(db, obj);
                return;
            }
            up.DoUpload(db, obj);
        }

        /// <summary>Выгрузка объектов определенного типа.</summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="list">Коллекция объектов. Не может быть равен null.</param>
        /// <param name="type">Тип объекта. Не может быть равен null. Если type равен list.GetType(), происходит выборка всех объектов указанного типа.</param>
        public void DoUpload(DbManager db, IList list, Type type)
        {
            // An empty list returns at once without resolving an uploader.
            if (list.Count == 0) return;
            // Получить дополнительный загрузчик выгружаемых объектов
            IDoUpload up = GetUploader(type);

            //NB: Если единственный объект - загружаем его для партнера без выборки всех объектов в список.
            object one = null;
            // A single element goes through the one-object path, which avoids the batch logic such
            // as per-owner grouping.
            if (list.Count == 1)
            {
                one = list[0];
            }

            if (up == null || up.GetType() == this.GetType())
            {
                if (one == null)
                {
                    DoUploadInternal(db, list, type);
                    return;
                }
                DoUploadInternal(db, one);
            }
            else
            {
                if (one == null)
                {
                    up.DoUpload(db, list, type);
                    return;
                }
                up.DoUpload(db, one);
            }
        }

        /// <summary>
        /// Получить список, содержащий требуемый тип объекта.
        /// NB: Метод загружает только выгружаемые объекты.
        /// </summary>
        /// <param name="type">Тип элемента. Не может быть равен null.</param>
        /// <param name="source">Исходная коллекция. Не может быть равен null.</param>
        /// <param name="destination">Выходная коллекция. Не может быть равен null.</param>
        /// <returns>Выходная коллекция. Не может быть равен null.</returns>
        private static IList GetList(Type type, IList source, IList destination)
        {
            foreach (object x in source)
            {
                // IsSameOrParent also accepts subclasses, so derived objects are included in the
                // result.
                if (TypeHelper.IsSameOrParent(type, x.GetType()))
                {
                    destination.Add(x);
                }
            }
            return destination;
        }

        /// <summary>
        /// Получить список, содержащий требуемый тип объекта.
        /// NB: Метод загружает только выгружаемые объекты.
        /// </summary>
        /// <param name="type">Тип элемента. Не может быть равен null.</param>
        /// <param name="source">Исходная коллекция. Не может быть равен null.</param>
        /// <returns>Выходная коллекция. Не может быть равен null.</returns>
        protected static IList GetList(Type type, IList source)
        {
            // The capacity equals the source size. That is the upper bound, reached when every
            // element matches.
            ArrayList destination = new ArrayList(source.Count);
            return GetList(type, source, destination);
        }

        /// <summary>
        /// Получить список, содержащий требуемый тип объекта.
        /// NB: Метод загружает только выгружаемые объекты.
        /// </summary>
        /// <typeparam name="FT">Тип элемента. Не может быть равен null.</typeparam>
        /// <param name="source">Исходная коллекция. Не может быть равен null.</param>
        /// <returns>Выходная коллекция. Не может быть равен null.</returns>
        protected static IList<FT> GetList<FT>(IList source)
        {
            // Add goes through the non-generic IList, so a match that cannot be stored as FT
            // throws at run time.
            List<FT> destination = new List<FT>(source.Count);
            GetList(typeof(FT), source, destination);
            return destination;
        }

        /// <summary>
        /// Выгрузка объектов определенного типа.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="list">Коллекция объектов. Не может быть равен null.</param>
        /// <param name="type">Тип объекта. Не может быть равен null. Если type равен list.GetType(), происходит выборка всех объектов указанного типа.</param>
        /// <returns>Признак успешности операции.</returns>
        protected virtual void DoUploadInternal(DbManager db, IList list, Type type)
        {
            if (TypeHelper.IsSameOrParent(typeof(ITimeable), typeof(T)))
            {
                //NB: сделано для ускорения загрузки банковских выписок.
                if (TypeHelper.IsSameOrParent(typeof(AccountStock), type))
                {
                    // Account stocks are grouped by owner, so each owner costs one query for
                    // schedules and one for holds instead of one query per stock. Owner must not
                    // be null.
                    foreach (var gr in list.OfType<AccountStock>().GroupBy(l => l.Owner.Id)
                        .Select(g => new { ownerId = g.Key, Stocks = g.Select(a => a as ITimeable).ToList() }))
                    {
                        // "ids" stays an unexecuted query. Both lookups below embed it as a
                        // subquery over all account stocks of that owner, not just those in the
                        // list.
                        var ids = db.GetTable<AccountStock>()
                                .Where(_ => _.Owner.Id == gr.ownerId)
                                .Select(_ => _.Id);
                        var schedules = _timingScheduleAccessor.Select(db, ids, MapDictionary.GetStockName(type));
                        var holdingsIds = db.GetTable<TimableHold>().Where(_ => ids.Contains(_.AccountStockId)).ToList();

                        if (schedules.Count > 0 || holdingsIds.Count > 0)
                        {                                                    
                            // Schedules and holds are distributed to the matching ITimeable
                            // objects by the mapping schema's relations. The call is skipped when
                            // both result sets are empty.
                            db.MappingSchema.MapResultSets(typeof(ITimeable), gr.Stocks, typeof(TimableHold), holdingsIds, typeof(TimingSchedule), schedules); 
                        }
                    }
                }
                else
                {
                    //Рассеиваем расписания...
                    foreach (T timable in list)
                    {
                        // Every other timeable type costs two queries per object. Schedule and
                        // Holds must be ArrayList instances, or the casts throw
                        // InvalidCastException.
                        List<TimingSchedule> schedules = _timingScheduleAccessor.Select(db, timable.Id, timable.StockType);
                        ((ArrayList)((ITimeable)timable).Schedule).AddRange(schedules);
                        List<TimableHold> holdings = db.GetTable<TimableHold>().Where(_ => _.AccountStockId == timable.Id).ToList();
                        ((ArrayList)((ITimeable)timable).Holds).AddRange(holdings);
                    }
                }
            }
        }

        /// <summary>
        /// Выгрузка одиночного объекта определенного типа.
        /// </summary>
        /// <param name="db">DbManager. Не может быть равен null.</param>
        /// <param name="obj">Объект. Не может быть равен null.</param>
        /// <returns>Признак успешности операции.</returns>
        protected virtual void DoUploadInternal([NotNull] DbManager db, [NotNull] object obj)
        {
            if (TypeHelper.IsSameOrParent(typeof(ITimeable), typeof(T)))
            {
                // The object must derive from TypableStockBase and implement ITimeable. Otherwise
                // the casts throw.
                var stock = (TypableStockBase)obj;
                var id = stock.Id;
                var type = stock.StockType;
                // Loaded schedules are appended, not replaced. Calling the upload twice on one
                // object duplicates its entries.
                List<TimingSchedule> schedules = _timingScheduleAccessor.Select(db, id, type);
                ((ArrayList)((ITimeable)obj).Schedule).AddRange(schedules);
                // Holds are matched by AccountStockId equal to the object's Id, whatever its
                // StockType.
                var holdingsIds = db.GetTable<TimableHold>().Where(_ => _.AccountStockId == id);        
                ((ArrayList)((ITimeable)obj).Holds).AddRange(holdingsIds.ToList());                            
            }
        }

        #endregion

        #endregion
    }
}
