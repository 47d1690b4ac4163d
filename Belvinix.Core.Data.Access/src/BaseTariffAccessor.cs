/*
 * Loads, caches and writes tariffs, each tied to a goods category and a pay-means category,
 * together with a tree of tariff extensions kept in their own table. Reads go through
 * LoadExtension, which swaps Good and PayRight for full category objects, loads every extension
 * row with the tariff's id, resolves what each row refers to, and builds the tree whose parentless
 * TariffExtension becomes tariff.Extension. Writes run inside InternalTransaction and walk the
 * same tree. Overloads without a DbManager pass the DbManager overloads to Exec. Methods marked
 * Cache keep results for up to TariffCacheMinutes, and writes marked ClearCache clear them.
 */
namespace Belvinix.Core.Data.Access
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BLToolkit.Aspects;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;
    using BLToolkit.DataAccess;
    using Belvinix.Common.Misc;
    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Access.Base;
    using Belvinix.Core.Data.Access.QueryObjects;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.ScheduleObjects;
    using Belvinix.Core.Data.Model.Tariffs;

    /// <summary>
    /// Класс, предоставляющий механизмы доступа к тарифам
    /// </summary>
    public abstract class BaseTariffAccessor : StockDataAccessNew<BaseTariff, BaseTariffAccessor>
    {
        /// <summary>
        /// Время хранения тарифов в кэше, в минутах
        /// </summary>
        public const int TariffCacheMinutes = 10;

        /// <summary>
        /// Serializes the one-time check in the instance constructor, so only one instance runs
        /// DoChecks even when several are created at once.
        /// </summary>
        private static readonly object CheckSyncRoot = new object();

        /// <summary>
        /// Run at most once by the first constructed instance, then set to null so later instances
        /// skip it.
        /// </summary>
        private static Action DoChecks;

        /// <summary>
        /// Lock object for NormalizeTariffId, so only one normalization pass runs at a time in this
        /// process.
        /// </summary>
        private static readonly object NormalizeTariffIdSyncRoot;

        /// <summary>
        /// Shared lookup returning the first tariff whose Good.Id and PayRight.Id both match, or
        /// null; used by SelectInternal and GetPayMethod.
        /// </summary>
        private static Func<DbManager, int, int, BaseTariff> GetTariff;

        /// <summary>
        /// Resolves the DayType of day extensions in ProcessExtension.
        /// </summary>
        private static readonly DayTypeAccessor _dayTypeAccessor;

        private static readonly TagAccessor _tagAccessor;

        private static readonly ClientCategoryAccessor _clientCategoryAccessor;

        /// <summary>
        /// Deletes single extension rows in DeleteExtensions.
        /// </summary>
        private static readonly SqlQuery<TariffExtensionBase> _extensionQuery;

        /// <summary>
        /// Supplies the id-to-category dictionary that LoadExtension uses to replace Good and
        /// PayRight.
        /// </summary>
        private static readonly CategoryAccessor _categoryAccessor;

        private static readonly PlaceTypeAccessor _placeTypeAccessor;

        static BaseTariffAccessor()
        {
            // The lookup and the accessors are built once and shared by every instance of every
            // derived accessor.
            GetTariff = (db, goodId, payId) => db.GetTable<BaseTariff>().FirstOrDefault(t => t.Good.Id == goodId && t.PayRight.Id == payId);
            _dayTypeAccessor = DayTypeAccessor.CreateInstance();
            _tagAccessor = TagAccessor.CreateInstance();
            _clientCategoryAccessor = ClientCategoryAccessor.CreateInstance();
            _extensionQuery = new SqlQuery<TariffExtensionBase>();
            _categoryAccessor = CategoryAccessor.CreateInstance();
            _placeTypeAccessor = PlaceTypeAccessor.CreateInstance();
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        protected BaseTariffAccessor()
        {
            // The lock makes the null check, the call and the reset a single step; without it two
            // threads could both see DoChecks set and run it twice.
            lock (CheckSyncRoot)
            {
                if (DoChecks != null)
                {
                    DoChecks();
                }

                DoChecks = null;
            }
        }

        private static void CheckTariffs()
        {
            // Normalization only runs when a default database configuration exists, since
            // NormalizeTariffId opens its own DbManager with the default settings.
            if (DbManager.DefaultConfiguration != null)
            {
                NormalizeTariffId();
            }
        }

        /// <summary>
        /// Выбирает все тарифы
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <returns>Cписок тарифов</returns>
        public override List<BaseTariff> SelectAll(DbManager db)
        {
            var tariffs = base.SelectAll(db);
            // Every tariff gets its categories and extension tree loaded, so a missing category
            // for any row throws from LoadExtension and fails the whole list.
            return this.ProcessTariffList(db, tariffs);
        }

        /// <summary>
        /// Выбирает все тарифы с указанным идентификатором товара
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="goodId">Идентификатор товара</param>
        /// <returns>Cписок тарифов</returns>
        [Cache(MaxMinutes = TariffCacheMinutes)]
        protected virtual List<BaseTariff> SelectAll(DbManager db, int goodId)
        {
            // Filters on the good's id only, so the list holds one tariff per pay-means category
            // that has a tariff for this good.
            var tariffs = db.GetTable<BaseTariff>().Where(@_ => @_.Good.Id == goodId).ToList();
            return this.ProcessTariffList(db, tariffs);
        }

        /// <summary>
        /// Выбирает все тарифы с указанным идентификатором товара
        /// </summary>
        /// <param name="good">Сток</param>
        /// <returns>Cписок тарифов</returns>
        public List<BaseTariff> SelectAll([NotNull] Stock good)
        {
            // Passes the cached protected overload to Exec, so repeated calls for the same good id
            // within the cache period reuse the loaded list.
            return this.Exec(this.SelectAll, good.Id);
        }

        /// <summary>
        /// Выбрать тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="goodId">Идентификатор товара</param>
        /// <param name="payId">Идентификатор платежного средства</param>
        /// <returns>Конкретный тариф</returns>
        [Cache(MaxMinutes = TariffCacheMinutes)]
        public virtual BaseTariff Select(DbManager db, int goodId, int payId)
        {
            // The extension tree is loaded only when a tariff exists; for an unknown good and pay
            // pair the method returns null, and that result is cached like any other.
            var tariff = SelectInternal(db, goodId, payId);
            if (tariff != null)
            {
                this.LoadExtension(db, tariff);
            }

            return tariff;
        }

        /// <summary>
        /// Выбрать тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="goodId">Идентификатор товара</param>
        /// <param name="payId">Идентификатор платежного средства</param>
        /// <returns>Конкретный тариф</returns>
        public BaseTariff Select(int goodId, int payId)
        {
            return this.Exec(this.Select, goodId, payId);
        }

        /// <summary>
        /// Выбрать тарифы по идентификатору сток дней 
        /// </summary>
        /// <param name="goodId">Идентификатор товара</param>
        /// <returns>Список тарифов</returns>
        public List<BaseTariff> Select(int goodId)
        {
            return this.Exec(this.Select, goodId);
        }

        /// <summary>
        /// Выбрать тарифы по идентификатору сток дней 
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="goodId">Идентификатор товара</param>
        /// <returns>Список тарифов</returns>
        public List<BaseTariff> Select(DbManager db, int goodId)
        {
            // This overload has no Cache attribute, so each call reads the database and reloads
            // every extension tree.
            var tariffs = db.GetTable<BaseTariff>()
                .Where(t => t.Good.Id == goodId)
                .ToList();
            // The Any check only skips ForEach on an empty list; the result is the same without
            // it.
            if (tariffs.Any())
            {
                tariffs.ForEach(t => this.LoadExtension(db, t));
            }

            return tariffs;
        }

        /// <summary>
        /// Выбрать тариф по идентификатору
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="id">Id тарифа</param>
        /// <returns>Конкретный тариф</returns>
        public override BaseTariff SelectByKey(DbManager db, int id)
        {
            // Extensions are loaded only for a found tariff; a missing id returns null.
            var tariff = base.SelectByKey(db, id);
            if (tariff != null)
            {
                this.LoadExtension(db, tariff);
            }

            return tariff;
        }

        /// <summary>
        /// Выбрать тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="good">Сток</param>
        /// <param name="pay">Платежное средство</param>
        /// <returns>Конкретный тариф</returns>
        public BaseTariff Select([NotNull] Stock good, [NotNull] PayMean pay)
        {
            return this.Exec(this.Select, good.Id, pay.Id);
        }

        /// <summary>
        /// Узнает, существует ли тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="goodId">Идентификатор товара</param>
        /// <param name="payId">Идентификатор платежного средства</param>
        /// <returns>Существует ли тариф</returns>
        [Cache(MaxMinutes = TariffCacheMinutes)]
        protected virtual bool IsTariffExist(DbManager db, int goodId, int payId)
        {
            // Checks existence without loading categories or extensions, so it never throws for a
            // tariff whose categories are missing.
            return SelectInternal(db, goodId, payId) != null;
        }

        /// <summary>
        /// Узнает, существует ли тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="good">Сток</param>
        /// <param name="pay">Платежное средство</param>
        /// <returns>Существует ли тариф</returns>
        public bool IsTariffExist([NotNull] Stock good, [NotNull] PayMean pay)
        {
            return this.Exec(this.IsTariffExist, good.Id, pay.Id);
        }

        /// <summary>
        /// Получить метод оплаты бронирования
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="goodId">Идентификатор категории товара</param>
        /// <param name="payId">Идентификатор категории средства платежа</param>
        /// <returns>Метод оплаты</returns>
        [Cache(MaxMinutes = TariffCacheMinutes)]
        public virtual BookingPayMethod? GetPayMethod(DbManager db, int goodId, int payId)
        {
            // Reads only the tariff row, without categories or extensions, which keeps this lookup
            // cheap.
            var tariff = GetTariff(db, goodId, payId);
            // Null means no tariff exists for the pair; a tariff whose PayByBooking column is null
            // also yields null.
            return tariff == null ? (BookingPayMethod?)null : tariff.PayByBooking;
        }

        /// <summary>
        /// Получить метод оплаты бронирования
        /// </summary>
        /// <param name="goodId">Идентификатор категории товара</param>
        /// <param name="payId">Идентификатор категории средства платежа</param>
        /// <returns>Метод оплаты</returns>
        public virtual BookingPayMethod? GetPayMethod(int goodId, int payId)
        {
            return this.Exec(this.GetPayMethod, goodId, payId);
        }

        private int NormalizePayByBooking()
        {
            return this.Exec(this.NormalizePayByBooking);
        }

        private int NormalizePayByBooking(DbManager db)
        {
            // Sets every tariff row whose PayByBooking is null to the enum's zero value and
            // returns the number of rows updated.
            return db.GetTable<BaseTariff>()
                .Where(_ => _.PayByBooking == default(BookingPayMethod?))
                .Set(_ => _.PayByBooking, default(BookingPayMethod))
                .Update();
        }

        /// <summary>
        /// Проверяет, есть ли расширения тарифов без ссылки на тариф
        /// </summary>
        /// <param name="dc">Контекст данных</param>
        /// <returns>Нужна ли нормализация</returns>
        public static bool NeedsNormalizeTariffId(IDataContext dc = null)
        {
            // When no context is passed a new DataContext is created.
            var context = dc;
            if (dc == null)
            {
                context = new DataContext();
            }

            // True as soon as a single extension row has no TariffId.
            return context.GetTable<TariffExtensionBase>().Any(_ => _.TariffId == null);
        }

        /// <summary>
        /// Проставляет ссылку на тариф во всех расширениях тарифов
        /// </summary>
        /// <returns>Выполнялась ли нормализация</returns>
        public static bool NormalizeTariffId()
        {
            lock (NormalizeTariffIdSyncRoot)
            {
                using (var db = new DbManager())
                {
                    // Returns early when no extension lacks TariffId, so repeated calls after a
                    // finished pass cost one Any query.
                    if (!NeedsNormalizeTariffId(db))
                    {
                        return false;
                    }

                    var tariffIds = db.GetTable<BaseTariff>().Select(_ => _.Id).ToArray();
                    var counter = 0;
                    // Tariff ids are dealt round-robin into partNum groups: with 4 processors
                    // partNum is 20, so ids at positions 0, 20, 40 fall in group 0, positions 1,
                    // 21, 41 in group 1, and so on.
                    var partNum = Environment.ProcessorCount * 5;
                    // ToList materializes the groups before AsParallel because the GroupBy key
                    // reads and increments the shared counter, which must run sequentially; each
                    // group is then handled by Normalize on its own DbManager.
                    tariffIds
                        .GroupBy(item => counter++ % partNum)
                        .Select(part => part.ToList())
                        .ToList()
                        .AsParallel()
                        .WithDegreeOfParallelism(partNum)
                        .ForAll(Normalize);
                    return true;
                }
            }
        }

        /// <summary>
        /// Each parallel batch opens its own DbManager, so batches do not share a connection.
        /// </summary>
        private static void Normalize(IEnumerable<int> tariffIds)
        {
            using (var db = new DbManager())
            {
                var sqlTreeQuery = new SqlQueryEx();
                foreach (var tariffId in tariffIds)
                {
                    // Starts from extension rows already holding this tariff id and uses them as
                    // roots of the subtree walk.
                    var extIds = db.GetTable<TariffExtensionBase>().Where(_ => _.TariffId == tariffId).Select(_ => _.Id).ToArray();
                    foreach (var extId in extIds)
                    {
                        // SelectTreeByRoot returns the root and its descendants; every node in
                        // that subtree then gets the root's TariffId in one update, which fills
                        // children that lack the column.
                        var childIds = sqlTreeQuery.SelectTreeByRoot<TariffExtensionBase>(db, extId).Select(a => a.Id);
                        db.GetTable<TariffExtensionBase>().Where(_ => childIds.Contains(_.Id))
                            .Set(_ => _.TariffId, tariffId)
                            .Update();
                    }
                }
            }
        }

        /// <summary>
        /// Обновление тарифа
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="tariff">Тариф</param>
        /// <returns>Кол-во затронутых строк</returns>
        [ClearCache]
        public override int Update(DbManager db, BaseTariff tariff)
        {
            var result = 0;
            // An unchanged tariff returns 0 without opening a transaction or writing its
            // extensions, even if only the extension tree was edited.
            if (!tariff.IsDirty)
            {
                return result;
            }

            return this.InternalTransaction(
                db,
                () =>
                {
                    // The tariff row is written first; the extension tree follows in the same
                    // transaction, so a failure in it rolls back the tariff update as well.
                    result = this.Query.Update(db, tariff);

                    if (tariff.Extension != null)
                    {
                        UpdateExtensions(db, tariff.Extension);
                    }

                    // Resets the tariff's change tracking only after every write succeeded, so a
                    // failed transaction leaves IsDirty set and a retry writes again.
                    tariff.AcceptChanges();
                    return result;
                });
        }

        /// <summary>
        /// Saves one node of the extension tree and then its subtree: newly added children are
        /// inserted, every current child is saved the same way, removed children are deleted with
        /// their subtrees, and only then is the node itself updated and its change tracking reset.
        /// </summary>
        private static void UpdateExtensions(DbManager db, TariffExtensionBase tariffExtension)
        {
            var globalIdQuery = new GlobalIdQuery(db);
            // TariffId is copied from the owning tariff on every node, so each row can be found by
            // the single TariffId query that LoadExtensions and Delete use.
            tariffExtension.TariffId = tariffExtension.Tariff.Id;
            foreach (TariffExtensionBase ext in tariffExtension.Extensions.NewItems)
            {
                globalIdQuery.Insert((object)ext);
            }

            // The recursion reaches new children too, so a node inserted above is also updated and
            // has its own children handled before AcceptChanges runs.
            foreach (TariffExtensionBase tariff in tariffExtension)
            {
                UpdateExtensions(db, tariff);
            }

            foreach (TariffExtensionBase ext in tariffExtension.Extensions.DelItems)
            {
                DeleteExtensions(db, ext);
            }

            globalIdQuery.Update((object)tariffExtension);

            tariffExtension.AcceptChanges();
        }

        /// <summary>
        /// Удаление тарифов по категории
        /// </summary>
        /// <param name="db"> Менеджер </param>
        /// <param name="c"> Категория </param>
        /// <returns> Кол-во затронутых строк</returns>
        public int Delete(DbManager db, Category c)
        {
            return this.InternalTransaction(
                db,
                () =>
                {
                    // A tariff matches when the category is either its pay means or its good, so a
                    // category used on both sides of a tariff yields that tariff once.
                    var ids = db.GetTable<BaseTariff>().Where(_ => _.PayRight.Id == c.Id || _.Good.Id == c.Id).Select(_ => _.Id).ToList();
                    foreach (var id in ids)
                    {
                        // Each tariff is reloaded with SelectByKey so Delete gets a full object;
                        // this also loads categories and extensions and throws when a category is
                        // missing, which aborts the transaction.
                        var tariff = this.SelectByKey(db, id);
                        this.Delete(db, tariff);
                    }

                    // Returns the number of tariffs removed, not the number of database rows,
                    // which also include their extension rows.
                    return ids.Count;
                });
        }

        /// <summary>
        /// Удаление тарифов по категории
        /// </summary>
        /// <param name="c"> Категория </param>
        /// <returns> Кол-во затронутых строк</returns>
        public int Delete(Category c)
        {
            return this.Exec(this.Delete, c);
        }

        /// <summary>
        /// Удаление тарифа
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="tariff">Тариф</param>
        /// <returns>Кол-во затронутых строк</returns>
        [ClearCache]
        public override int Delete(DbManager db, BaseTariff tariff)
        {
            return this.InternalTransaction(
                db,
                () =>
                {
                    // Removes every extension row carrying this tariff id in one statement before
                    // the tariff row.
                    db.GetTable<TariffExtensionBase>().Where(_ => _.TariffId == tariff.Id).Delete();

                    return this.Query.Delete(db, tariff);
                });
        }

        /// <summary>
        /// Вставить тариф в таблицу (TariffBase)
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="tariff">Тариф</param>
        /// <returns>Id записи</returns>
        [ClearCache]
        public override int Insert(DbManager db, [NotNull] BaseTariff tariff)
        {
            // Both the good type and the pay-means type must be set; either left at None is
            // rejected before any transaction starts.
            if (tariff.TargetGoodType == Belvinix.Common.StockName.None)
            {
                throw new ArgumentException("Сток, для которого создается тариф не задан");
            }

            if (tariff.PayRightType == Belvinix.Common.StockName.None)
            {
                throw new ArgumentException("Платежное средство, для которого создается тариф не задано");
            }

            return this.InternalTransaction(
                db,
                () =>
                {
                    // The tariff row is inserted before its extensions, because InsertExtensions
                    // copies each node's TariffId from the tariff's Id.
                    var id = GlobalIdQuery.Insert(db, tariff);

                    if (tariff.Extension != null)
                    {
                        // One GlobalIdQuery instance is shared by the whole recursive insert of
                        // the extension tree.
                        InsertExtensions(new GlobalIdQuery(db), tariff.Extension);
                    }

                    tariff.AcceptChanges();

                    return id;
                });
        }

        /// <summary>
        /// Inserts a node before recursing into its children, so a parent row always exists before
        /// the rows below it.
        /// </summary>
        private static void InsertExtensions(GlobalIdQuery query, TariffExtensionBase extension)
        {
            extension.TariffId = extension.Tariff.Id;
            query.Insert((object)extension);
            foreach (TariffExtensionBase ext in extension)
            {
                InsertExtensions(query, ext);
            }
        }

        /// <summary>
        /// Deletes depth-first: current children, then removed children, each with its own subtree,
        /// and the node itself last, so no child row outlives its parent.
        /// </summary>
        private static void DeleteExtensions(DbManager db, TariffExtensionBase tariffExtension)
        {
            foreach (TariffExtensionBase extension in tariffExtension)
            {
                DeleteExtensions(db, extension);
            }

            foreach (TariffExtensionBase ext in tariffExtension.Extensions.DelItems)
            {
                DeleteExtensions(db, ext);
            }

            _extensionQuery.Delete(db, tariffExtension);
        }

        private List<BaseTariff> ProcessTariffList(DbManager db, List<BaseTariff> tariffs)
        {
            foreach (var baseTariff in tariffs)
            {
                this.LoadExtension(db, baseTariff);
            }

            return tariffs;
        }

        /// <summary>
        /// Выбрать тариф по идентификаторам сток дней и платежного средства
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="targetGoodId">Идентификатор товара, к которому относится тариф</param>
        /// <param name="payRightId">Id платежного средства, к которому относится тариф</param>
        /// <returns>Конкретный тариф</returns>
        protected static BaseTariff SelectInternal(DbManager db, int targetGoodId, int payRightId)
        {
            return GetTariff(db, targetGoodId, payRightId);
        }

        /// <summary>
        /// Заполняет поле Extension у BaseTariff 
        /// </summary>
        /// <param name="db">Менеджер БД</param>
        /// <param name="tariff">Тариф</param>
        private void LoadExtension(DbManager db, BaseTariff tariff)
        {
            var categories = _categoryAccessor.SelectDictionary(db);
            Category good, pay;
            // A category id missing from the dictionary may mean the cached dictionary is stale,
            // so the CategoryAccessor cache is cleared and the dictionary is read once more before
            // giving up.
            if (!categories.TryGetValue(tariff.Good.Id, out good) || !categories.TryGetValue(tariff.PayRight.Id, out pay))
            {
                CacheAspect.ClearCache(typeof(CategoryAccessor));
                categories = _categoryAccessor.SelectDictionary(db);
                if (!categories.TryGetValue(tariff.Good.Id, out good) || !categories.TryGetValue(tariff.PayRight.Id, out pay))
                {
                    // Raised when a category is still missing after the reload.
                    throw new TerminateException(
                        $"Нет категории для {tariff.Good.Id} или {tariff.PayRight.Id}", false);
                }
            }

            tariff.Good = good;
            // The pay-means category is cast to PayMean; a category of another type there throws
            // InvalidCastException.
            tariff.PayRight = (PayMean)pay;

            this.LoadExtensions(db, null, tariff);

            // Resets change tracking after the loaded references are set, so a freshly selected
            // tariff is not dirty and Update skips it unless it is changed afterwards.
            tariff.AcceptChanges();
        }

        private void LoadExtensions(DbManager db, TariffExtensionBase tariffExtension, BaseTariff tariff)
        {
            // All extension rows of the tariff come back as one flat list in a single query; the
            // tree is built from that list below.
            var tariffExtensions =
                db.GetTable<TariffExtensionBase>().Where(_ => _.TariffId == tariff.Id).ToList();

            foreach (var ext in tariffExtensions)
            {
                // Each row gets its owning tariff set, which UpdateExtensions and InsertExtensions
                // later read for TariffId.
                ext.Tariff = tariff;
                this.ProcessExtension(db, ext);
            }


            // Links the flat list into a parent-child tree, with the same list used as both the
            // parents and the children.
            TariffExtensionAccessor.MapSelf(
                db,
                tariffExtensions,
                tariffExtensions);

            // The root is the first TariffExtension without a parent; if none exists,
            // tariff.Extension becomes null.
            tariff.Extension =
                tariffExtensions.OfType<TariffExtension>()
                    .FirstOrDefault(a => a.ParentId == null);
        }

        [Cache(MaxMinutes = 9)]
        protected virtual Tuple<Schedule, Dictionary<int, TimingInterval>> GetSchedule(
             DbManager db,
             int scheduleId)
        {
            var intervals = db.GetTable<TimingInterval>();
            var schedules = db.GetTable<Schedule>();
            // The inner join returns one row per interval of the schedule, each carrying the same
            // schedule object.
            var resps = (from i in intervals
                         join s in schedules
                         on i.ScheduleId equals s.Id
                         where s.Id == scheduleId
                         select new { Interval = i, Schedule = s }).ToList();

            // A schedule with no intervals yields no rows, so Item1 is null and the caller keeps
            // its own Schedule reference.
            var schedule = resps.Count > 0 ? resps[0].Schedule : null;

            var dic = new Dictionary<int, TimingInterval>();
            foreach (var response in resps)
            {
                // Keyed by interval id for the lookup in ProcessExtension; a repeated id keeps the
                // last interval read.
                dic[response.Interval.Id] = response.Interval;
            }

            return new Tuple<Schedule, Dictionary<int, TimingInterval>>(schedule, dic);
        }

        private void ProcessExtension(DbManager db, TariffExtensionBase tariffExtension)
        {
            // Each extension type swaps its stored reference for the full entity; the cast must
            // match Type, or an InvalidCastException is thrown.
            switch (tariffExtension.Type)
            {
                case TariffExtensionBase.ExtensionType.Day:
                    var dayTariffExtension = (DayTariffExtension)tariffExtension;
                    // Falls back to the existing DayType object when no day type with that id is
                    // found.
                    dayTariffExtension.DayType = _dayTypeAccessor.SelectByKey(db, dayTariffExtension.DayType.Id)
                                                 ?? dayTariffExtension.DayType;
                    break;
                case TariffExtensionBase.ExtensionType.Schedule:
                    var scheduleTariffExtension = (ScheduleTariffExtension)tariffExtension;
                    var respsAndSched = this.GetSchedule(db, scheduleTariffExtension.Schedule.Id);
                    scheduleTariffExtension.Schedule = respsAndSched.Item1 ?? scheduleTariffExtension.Schedule;
                    TimingInterval interval;
                    // The interval is replaced only when it belongs to the loaded schedule;
                    // otherwise the existing Interval object stays.
                    if (respsAndSched.Item2.TryGetValue(scheduleTariffExtension.Interval.Id, out interval))
                    {
                        scheduleTariffExtension.Interval = interval;
                    }

                    break;
                case TariffExtensionBase.ExtensionType.Tag:
                    var tagTariffExtension = (AccountTagTariffExtension)tariffExtension;
                    tagTariffExtension.Tag = _tagAccessor.SelectByKey(db, tagTariffExtension.Tag.Id) ?? tagTariffExtension.Tag;
                    break;
                case TariffExtensionBase.ExtensionType.ClientCategory:
                    var clientCategoryTariffExtension = (ClientCategoryTariffExtension)tariffExtension;
                    var category = _clientCategoryAccessor.SelectByKey(db, clientCategoryTariffExtension.ClientCategory.Id);
                    if (category != null)
                    {
                        clientCategoryTariffExtension.ClientCategory = category;
                    }

                    break;
                case TariffExtensionBase.ExtensionType.PlaceType:
                    var placTypeTariffExtension = (PlaceTypeTariffExtension)tariffExtension;
                    // The default name stays when PlaceTypeId is null or no place type with that
                    // id is found.
                    placTypeTariffExtension.PlaceTypeName = "Без типа места";

                    Belvinix.Core.Data.Model.PlaceBooking.PlaceType placeType = null;
                    if (placTypeTariffExtension.PlaceTypeId.HasValue)
                    {
                        placeType = _placeTypeAccessor.SelectByKey(db, placTypeTariffExtension.PlaceTypeId.Value);
                    }

                    if (placeType != null)
                    {
                        placTypeTariffExtension.PlaceTypeName = placeType.Name;
                    }
                    break;
                // Other extension types are kept as loaded, with no references resolved.
                default:
                    break;
            }
        }
    }
}
