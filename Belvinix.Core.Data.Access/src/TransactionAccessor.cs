using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Transactions;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Отвечает за выборку транзакций части ядра для получения информации по совершенным транзакциям
    /// </summary>
    public abstract class TransactionAccessor : DataAccess<MasterTransaction, TransactionAccessor>
    {
        #region Класс для выборки перекрестных транзакций

        /// <summary>
        /// Объект для хранениия количества определенного товара, охваченного перекрестной транзакцией
        /// </summary>
        public class SelectCross
        {
            /// <summary>
            /// Дата транзакции
            /// </summary>
            public DateTime DT;

            /// <summary>
            /// Имя Покупателя
            /// </summary>
            public string FirstName;

            /// <summary>
            /// Отчество Покупателя
            /// </summary>
            public string SecondName;

            /// <summary>
            /// Фамилия Покупателя
            /// </summary>
            public string LastName;

            /// <summary>
            /// Категория товара
            /// </summary>
            public string GoodName;

            /// <summary>
            /// Название варианта оплаты некоторого товара
            /// </summary>
            public string PayName;

            /// <summary>
            /// Код карты Покупателя
            /// </summary>
            public string CardCode;

            /// <summary>
            /// Название географии
            /// </summary>
            public string PlaceName;

            /// <summary>
            /// Id географии
            /// </summary>
            public int PlaceId;

            /// <summary>
            /// Является ли покупатель ВИП
            /// </summary>
            public bool IsVip;

            /// <summary>
            /// Конструктор класса
            /// </summary>
            /// <param name="dt">дата транзакции</param>
            /// <param name="firstName">Имя Покупателя</param>
            /// <param name="secondName">Отчество Покупателя</param>
            /// <param name="lastName">Фамилия Покупателя</param>
            /// <param name="payname">Название варианта оплаты некоторого товара</param>
            /// <param name="cardcode">Код карты Покупателя</param>
            /// <param name="placeName">Название географии</param>
            /// <param name="placeId">Id географии</param>
            /// <param name="isVip">Является ли покупатель ВИП</param>
            /// <param name="goodname">Категория товара</param>
            public SelectCross(DateTime dt, string firstName, string secondName, string lastName, string goodname,
                               string payname,
                               string cardcode, string placeName, int placeId, bool isVip)
            {
                DT = dt;
                FirstName = firstName;
                SecondName = secondName;
                LastName = lastName;
                GoodName = goodname;
                PayName = payname;
                CardCode = cardcode;
                PlaceName = placeName;
                PlaceId = placeId;
                IsVip = isVip;
            }
        }

        #endregion

        #region "MapResultSets"

        /// <summary>
        /// Выполняет связывание материнских объектов транзакции и объектов деталей транзакции
        /// </summary>
        /// <param name="db">DbManager для работы с БД</param>
        /// <param name="masterTransactions">список объектов материнских транзакции</param>
        /// <param name="transactionDetails">список объектов деталей транзакции</param>
        internal static void MapTransactionResultSets(DbManager db, IList masterTransactions,
                                                      IList transactionDetails)
        {
            // Relations are set in both directions, so each master gets its Details list and each
            // detail gets its MasterTransaction back-reference. Both are keyed on
            // MasterTransactionId.
            var masterTransactionsMapSet = new MapResultSet(typeof (MasterTransaction), masterTransactions);
            var transactionDetailsMepSet = new MapResultSet(typeof (TransactionDetail), transactionDetails);
            // добавить для материнской транзакции, подчиненный набор деталей транзакции
            masterTransactionsMapSet.AddRelation(transactionDetailsMepSet,
                                                 "MasterTransactionId", "MasterTransactionId", "Details");
            // для деталей транзакции установка родителя - материнской транзакции
            transactionDetailsMepSet.AddRelation(masterTransactionsMapSet,
                                                 "MasterTransactionId", "MasterTransactionId", "MasterTransaction");
            // MapResultSets fills the navigation members on the objects already in the lists.
            // Nothing is re-queried.
            db.MappingSchema.MapResultSets(masterTransactionsMapSet, transactionDetailsMepSet);
        }

        /// <summary>
        /// Выполняет связывание материнского объекта транзакции и объектов деталей транзакции
        /// </summary>
        /// <param name="db">DbManager для работы с БД</param>
        /// <param name="masterTransaction">материнская транзакция</param>
        /// <param name="transactionDetails">список объектов деталей транзакции</param>
        private static void MapTransactionResultSets(DbManager db, MasterTransaction masterTransaction, IList transactionDetails)
        {
            // A one-item list wraps a single master so the list overload can link it with its
            // details.
            var list = new List<MasterTransaction> { masterTransaction };
            MapTransactionResultSets(db, list, transactionDetails);
        }

        #endregion

        #region Select

        /// <summary>
        /// Считывает данные об определенной транзакции, включая детали
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="id">номер (id) считываемой транзакции</param>
        /// <returns>Объект материнской транзакции или null, если не найден</returns>
        public override MasterTransaction SelectByKey(DbManager db, int id)
        {
            // The base query loads only the master row. Details and place are attached afterwards.
            var r = Query.SelectByKey(db, id);
            if (r == null) return null;

            var t = SelectByMasterTransactionId(db, id);
            MapTransactionResultSets(db, r, t);
            // The place is replaced by the fully loaded Geography when it is found. Otherwise the
            // reference that came with the master is kept. This reads r.Place.Id, so it relies on
            // Place being non-null.
            r.Place = GeographyAccessor.CreateInstance().SelectByKey(db, r.Place.Id) ?? r.Place;
            return r;
        }

        /// <summary>
        /// Выбирает все материнские транзакции, включая детали
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <returns>Список материнских транзакций</returns>
        public override List<MasterTransaction> SelectAll(DbManager db)
        {
            // All masters, all details and all geographies are read in full. Linking then happens
            // in memory, so the cost grows with the whole table.
            var l = Query.SelectAll(db);
            var details = new SqlQuery<TransactionDetail>().SelectAll(db);
            var geos = GeographyAccessor.CreateInstance().SelectAll(db);
            TransactionAccessor.MapTransactionResultSets(db, l, details);
            // This attaches Geography objects to the masters by the relation declared in the
            // model.
            RelationsHelper.MapResultSets(db.MappingSchema, typeof (MasterTransaction), l, typeof (Geography), geos);
            return l;
        }

        /// <summary>
        /// Выбор всех деталей транзакций
        /// </summary>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails()
        {
            return this.Exec(SelectAllDetails);
        }

        /// <summary>
        /// Выбор всех деталей транзакций
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails(DbManager db)
        {
            // Masters are loaded only so the details get their MasterTransaction back-reference.
            // Only the details are returned.
            var l = Query.SelectAll(db);
            var details = new SqlQuery<TransactionDetail>().SelectAll(db);
            TransactionAccessor.MapTransactionResultSets(db, l, details);
            return details;
        }

        /// <summary>
        /// Выбор материнских транзакций по источнику и назначению денег
        /// </summary>
        /// <param name="superAccountFromId">id Источника денег (из какого документа)</param>
        /// <param name="superAccountToId">id Назначения денег (в какой документ)</param>
        /// <returns>Список материнских транзакций</returns>
        public List<MasterTransaction> SelectAll(int superAccountFromId, int superAccountToId)
        {
            return this.Exec(SelectAll, superAccountFromId, superAccountToId);
        }

        /// <summary>
        /// Выбор материнских транзакций по источнику и назначению денег
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountFromId">id Источника денег (из какого документа)</param>
        /// <param name="superAccountToId">id Назначения денег (в какой документ)</param>
        /// <returns>Список материнских транзакций</returns>
        public List<MasterTransaction> SelectAll(DbManager db, int superAccountFromId, int superAccountToId)
        {
            // The two document ids are treated as a set. A master matches in either direction,
            // from A to B or from B to A.
            var mtr = SelectMasterTransactionBySourceAndDestination(db, superAccountFromId, superAccountToId);
            var geos = GeographyAccessor.CreateInstance().SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, typeof (MasterTransaction), mtr, typeof (Geography), geos);
            // Details are queried once per master, one round trip each.
            foreach(var _mtr in mtr)
            {
                var _details = SelectByMasterTransactionId(db, _mtr.Id);
                MapTransactionResultSets(db, _mtr, _details);
            }
            return mtr;
        }

        /// <summary>
        /// Выбор материнских транзакций, в которых определенный документ является источником или назначением денег
        /// </summary>
        /// <param name="superAccountId">id документа</param>
        /// <returns>Список материнских транзакций</returns>
        public List<MasterTransaction> SelectAll(int superAccountId)
        {
            return this.Exec(SelectAll, superAccountId);
        }

        /// <summary>
        /// Выбор материнских транзакций, в которых определенный документ является источником или назначением денег
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountId">id документа</param>
        /// <returns>Список материнских транзакций</returns>
        public List<MasterTransaction> SelectAll(DbManager db, int superAccountId)
        {
            // Any master with the document on either side is included.
            var mtr = SelectMasterTransactionBySourceOrDestination(db, superAccountId);
            var geos = GeographyAccessor.CreateInstance().SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, typeof (MasterTransaction), mtr, typeof (Geography), geos);
            foreach(var _mtr in mtr)
            {
                var _details = SelectByMasterTransactionId(db, _mtr.Id);
                MapTransactionResultSets(db, _mtr, _details);
            }
            return mtr;
        }

        /// <summary>
        /// Выбор деталей транзакций по id SuperAccount, в которых в каком-либо столбике есть определенный документ, указанный id
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountId">id Документа</param>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails(DbManager db, int superAccountId)
        {
            return SelectDetailsForSuperAccount(db, superAccountId);
        }

        /// <summary>
        /// Выбор деталей транзакций по id SuperAccount, в которых в каком-либо столбике есть определенный документ, указанный id
        /// </summary>
        /// <param name="superAccountId">id Документа</param>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails(int superAccountId)
        {
            return this.Exec(SelectAllDetails, superAccountId);
        }

        /// <summary>
        /// Выбор деталей материнских транзакций по источнику и назначению денег
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountFromId">id источника денег</param>
        /// <param name="superAccountToId">id получателя денег</param>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails(DbManager db, int superAccountFromId, int superAccountToId)
        {
            // Masters are matched in either direction, as in SelectAll. Each master's details are
            // linked to it before they are collected.
            var mtr = SelectMasterTransactionBySourceAndDestination(db, superAccountFromId, superAccountToId);
            var details = new List<TransactionDetail>();
            foreach(var _tr in mtr)
            {
                var _details = SelectByMasterTransactionId(db, _tr.Id);
                MapTransactionResultSets(db, _tr, _details);
                details.AddRange(_details);
            }
            return details;
        }

        /// <summary>
        /// Выбор деталей материнских транзакций по источнику и назначению денег
        /// </summary>
        /// <param name="superAccountFromId">id источника денег</param>
        /// <param name="superAccountToId">id получателя денег</param>
        /// <returns>Список деталей транзакций</returns>
        public List<TransactionDetail> SelectAllDetails(int superAccountFromId, int superAccountToId)
        {
            return this.Exec(SelectAllDetails, superAccountFromId, superAccountToId);
        }

        #endregion

        /// <summary>
        /// Проверка информации о транзакции
        /// </summary>
        /// <param name="machine">имя ТРК</param>
        /// <param name="amount">количество, перемещаемое в транзакции</param>
        /// <param name="superAccountIdFrom">id документа из которого перемещается товар</param>
        /// <param name="superAccountIdTo">id документа в который перемещается товар</param>
        /// <param name="stockInfoIdFrom">id остатка-отправителя</param>
        /// <param name="stockInfoIdTo">id остатка-получателя</param>
        /// <param name="startTime">время после которого ведётся поиск</param>
        /// <returns>присутствует ли транзакция в результирующих таблицах</returns>
        public virtual bool IsExist(string machine, decimal amount, int? superAccountIdFrom, int? superAccountIdTo,
                                    int? stockInfoIdFrom, int? stockInfoIdTo, DateTime startTime)
        {
            // Exactly one side of the movement may be unspecified. Each end needs a document id or
            // a stock id, and not all four may be set. For example, from=5, to=null,
            // stockFrom=null, stockTo=7 passes. from=null and stockFrom=null throws.
            if ((superAccountIdFrom == null && stockInfoIdFrom == null)
                || superAccountIdTo == null && stockInfoIdTo == null
                || (superAccountIdFrom != null && stockInfoIdFrom != null && superAccountIdTo != null && stockInfoIdTo != null))
            {
                throw new ArgumentException();
            }

            int count;
            var db = GetDbManager();
            try
            {
                // Each null id parameter is compared with its column as written, so a null
                // argument takes part in the filter instead of being ignored. Amount must match
                // exactly, and TransTime is strictly later than startTime.
                count = (from tr in
                             (from _ in db.GetTable<TransactionDetail>()
                              where _.Amount == amount
                              where _.StockInfoTo.Id == stockInfoIdTo
                              where _.StockInfoFrom.Id == stockInfoIdFrom
                              where _.SuperAccountIdTo == superAccountIdTo
                              where _.SuperAccountIdFrom == superAccountIdFrom
                              select _)
                         join mtr in db.GetTable<MasterTransaction>() on tr.MasterTransactionId equals mtr.Id
                         select new {Tr = tr, Mtr = mtr})
                    .Where(_ => (machine == null || _.Mtr.Machine.StartsWith(machine + "@"))
                                && _.Mtr.TransTime > startTime)
                    .Count();
            }
            finally
            {
                Dispose(db);
            }

            // Zero matches and several matches both give false. Only a single matching detail
            // counts as existing.
            return count == 1;
        }

        /// <summary>
        /// Метод для поиска колисества материала, перемещаемого в транзакции.
        /// </summary>
        /// <param name="machine">имя ТРК</param>
        /// <param name="saIdFrom">id документа OD</param>
        /// <param name="saIdTo">id документа DO</param>
        /// <param name="stockIdFrom">id остатка-отправителя id material в Linq2Sql</param>
        /// <param name="stockIdTo">id остатка-получателя</param>
        /// <param name="endTime">начало конца периода Last Transaction</param>
        /// <returns>сумма перемещаемого товара по транзакции.</returns>
        public virtual decimal GetAmount(string machine, int? saIdFrom, int? saIdTo, int? stockIdFrom, int? stockIdTo,
                                 DateTime endTime)
        {
            // Passing DateTime.MinValue as the start turns off the lower time bound, so the search
            // covers everything up to endTime.
            return GetAmount(machine, saIdFrom, saIdTo, stockIdFrom, stockIdTo, endTime, DateTime.MinValue);
        }

        /// <summary>
        /// Метод для поиска количества материала, перемещаемого в транзакции
        /// </summary>
        /// <param name="machine">имя ТРК</param>
        /// <param name="saIdFrom">id документа OD</param>
        /// <param name="saIdTo">id документа DO</param>
        /// <param name="stockIdFrom">id остатка-отправителя</param>
        /// <param name="stockIdTo">id остатка-получателя</param>
        /// <param name="endTime">начало конца периода Last Transaction</param>
        /// <param name="startTime">начало начала периода Fist Transaction</param>
        /// <returns>сумма перемещаемого товара по транзакции.</returns>
        public virtual decimal GetAmount(string machine, int? saIdFrom, int? saIdTo, int? stockIdFrom, int? stockIdTo,
                                 DateTime endTime, DateTime startTime)
        {
            // This uses the same argument rule as IsExist. Each end needs a document or stock id,
            // and not all four may be given.
            if ((saIdFrom == null && stockIdFrom == null)
                || saIdTo == null && stockIdTo == null
                || (saIdFrom != null && stockIdFrom != null && saIdTo != null && stockIdTo != null))
            {
                throw new ArgumentException();
            }
            Console.WriteLine("TransactionAccessor.GetAmount : saIdFrom == {0}, saIdTo == {1}, stockIdFrom == {2}, stockIdTo == {3}, startTime == {4}",
                saIdFrom == null ? "null" : saIdFrom.Value.ToString(),
                saIdTo == null ? "null" : saIdTo.Value.ToString(),
                stockIdFrom == null ? "null" : stockIdFrom.Value.ToString(),
                stockIdTo == null ? "null" : stockIdTo.Value.ToString(),
                startTime);
            decimal num;

            var db = GetDbManager();
            try
            {
                var details = db.GetTable<TransactionDetail>();
                var masters = db.GetTable<MasterTransaction>();
                // Sorting by descending detail Id makes FirstOrDefault below pick the newest
                // matching detail, which is the last transaction before endTime.
                var filteredDetails = (from _ in details
                            where _.StockInfoTo.Id == stockIdTo
                            where _.StockInfoFrom.Id == stockIdFrom
                            where _.SuperAccountIdTo == saIdTo
                            where _.SuperAccountIdFrom == saIdFrom
                            select _).OrderByDescending(_ => _.Id);
                var connectedDetails =
                    from tr in filteredDetails
                    join mtr in masters on tr.MasterTransactionId equals mtr.Id into gj
                    select new {tr, gj};

                // The left join through DefaultIfEmpty can yield a detail with a null master. The
                // Where then reads Mtr.Machine and Mtr.TransTime on that master.
                var filtered = ((from detailedMasters in connectedDetails
                                from g in detailedMasters.gj.DefaultIfEmpty()
                                select new {Tr = detailedMasters.tr, Mtr = g}).Where(
                                    _ => (machine == null || _.Mtr.Machine.StartsWith(machine + "@")) && _.Mtr.TransTime <= endTime));

                // DateTime.MinValue means no lower bound, and the two-argument overload passes
                // exactly that.
                if (startTime != DateTime.MinValue)
                {
                    // A start earlier than SqlDateTime.MinValue is raised to it, because SQL
                    // datetime cannot hold earlier values. For example, 0001-01-01 plus one tick
                    // becomes 1753-01-01.
                    if (startTime < SqlDateTime.MinValue) startTime = SqlDateTime.MinValue.Value;
                    filtered = filtered.Where(_ => _.Mtr.TransTime >= startTime);
                }

                // Only the newest matching row is used. Its Amount is returned as is, not summed
                // over several transactions.
                var result = filtered.FirstOrDefault();

                var last = result == null ? null : result.Mtr;

                // When nothing matches, the method writes diagnostics to the console and returns
                // 0. Callers cannot tell "no transaction" from an amount of zero.
                if (last == null)
                {
                    Console.WriteLine("Не найдена мастер-транзакция!");
                    // The diagnostic dump covers only masters with Id above 1000000 that have a
                    // detail touching saIdTo or saIdFrom. It prints every detail of those masters.
                    var q1 = masters.Where(_ => _.Id > 1000000);
                    var q2 = details.Where(_ => _.SuperAccountIdTo == saIdTo || _.SuperAccountIdFrom == saIdFrom);
                    var q3 =
                        q1.Join(q2, mt => mt.Id, tr => tr.MasterTransactionId,
                                (mt, tr) => mt).Join(details, mt => mt.Id, tr => tr.MasterTransactionId, (mt, tr) => new {mt, tr});
                    foreach (var _ in q3)
                    {
                        var mt = _.mt;
                        var tr = _.tr;
                        Console.WriteLine(
                            "mtId {0} : saFrom {1} -> saTo {2} : asFrom {3} -> asTo {4}, Amount = {5}, TransTime = {6}",
                            mt.Id,
                            tr.SuperAccountIdFrom,
                            tr.SuperAccountIdTo,
                            tr.StockInfoFrom,
                            tr.StockInfoTo,
                            tr.Amount,
                            mt.TransTime);
                    }
                    num = new decimal(0);
                }
                else
                {
                    Console.WriteLine("Мастер-транзакция найдена (Id == {0})", last.Id);
                    var detail = result.Tr;

                    // A result was found, so detail is taken from the same row. The null check
                    // guards the joined shape.
                    if(detail != null)
                    {
                        num = detail.Amount;
                        Console.WriteLine("Деталь транзакции найдена, num == {0}", num);
                    }
                    else
                    {
                        Console.WriteLine("Не найдена деталь транзакции!");
                        num = new decimal(0);
                    }
                }
            }
            finally
            {
                Dispose(db);
            }

            return num;
        }

        /// <summary>
        /// Обновить информацию о транзакции.
        /// </summary>
        /// <param name="db">для получения информации о транзакции</param>
        /// <param name="obj">обновленная информация о транзакции</param>
        /// <returns>возвращает 1 в случае успеха, 0 - если нет</returns>
        /// Exception>Обнавлять транзакции нельзя, нужно вместо этого создавать новые.
        public override int Update(DbManager db, MasterTransaction obj)
        {
            // Transactions are never changed in place. A new transaction has to be created
            // instead.
            throw new NotImplementedException("Update is not implemented in TransactionAccessor");
        }

        /// <summary>
        /// Вставить информацию о транзакции.
        /// </summary>
        /// <param name="db">для получения информации о транзакции</param>
        /// <param name="newObj">новая транзакция, которую нужно сохранить в БД</param>
        /// <returns>возвращает 1 в случае успеха, 0 - если нет</returns>
        /// Exception>Нужно использовать InsertWithIdentity
        public override int Insert(DbManager db, MasterTransaction newObj)
        {
            // Plain Insert is refused. Another insertion path has to be used.
            throw new NotImplementedException("Insert is not implemented in TransactionAccessor");
        }

        /// <summary>
        /// Удалить информацию о транзакции.
        /// </summary>
        /// <param name="db">для работы с БД</param>
        /// <param name="obj">транзакция, которую нужно удалить</param>
        /// <returns>возвращает 1 в случае успеха, 0 - если нет</returns>
        /// Exception>Удалять транзакции нельзя, нужно вместо этого делать их возвраты.
        public override int Delete(DbManager db, MasterTransaction obj)
        {
            // Transactions are never deleted. A return transaction has to be made instead.
            throw new NotImplementedException("Delete is not implemented in TransactionAccessor");
        }

        /// <summary>
        /// Выбирает только материнские транзакции, в которых есть определенный документ в качестве получателя/источника 
        /// денег с обеих сторон
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountFromId">id Источника денег (из какого документа)</param>
        /// <param name="superAccountToId">id Назначения денег (в какой документ)</param>
        /// <returns>Список материнских транзакций</returns>
        protected List<MasterTransaction> SelectMasterTransactionBySourceAndDestination(DbManager db, int superAccountFromId, int superAccountToId)
        {
            // Both sides must be one of the two ids. So from=A, to=A also matches when A is one of
            // them.
            return (from mt in db.GetTable<MasterTransaction>()
                    where (mt.SuperAccountFrom == superAccountFromId || mt.SuperAccountFrom == superAccountToId) &&
                    (mt.SuperAccountTo == superAccountFromId || mt.SuperAccountTo == superAccountToId)
                    select mt).ToList();
        }

        /// <summary>
        /// Выбирает только те материнские транзакции, в которых в каком-либо столбце
        /// есть определенный документ
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountId">id Документа</param>
        /// <returns>Список материнских транзаций</returns>
        protected List<MasterTransaction> SelectMasterTransactionBySourceOrDestination(DbManager db, int superAccountId)
        {
            return (from mt in db.GetTable<MasterTransaction>()
                    where mt.SuperAccountFrom == superAccountId || mt.SuperAccountTo == superAccountId
                    select mt).ToList();
        }

        /// <summary>
        /// Выбирает материнские транзакции по какому-либо документу
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="superAccountId">id документа</param>
        /// <returns>Список материнских транзакций</returns>
        protected List<MasterTransaction> SelectMasterTransaction(DbManager db, int superAccountId)
        {
            return (from mt in db.GetTable<MasterTransaction>()
                    where mt.SuperAccountFrom == superAccountId || mt.SuperAccountTo == superAccountId
                    select mt).ToList();
        }

        /// <summary>
        /// Выбирает детали материнской транзакции по id материнской транзакции
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="masterTransactionId">id материнской транзакции</param>
        /// <returns>Список деталей транзакции</returns>
        protected List<TransactionDetail> SelectByMasterTransactionId(DbManager db, int masterTransactionId)
        {
            return (from t in db.GetTable<TransactionDetail>()
                    where t.MasterTransactionId == masterTransactionId
                    select t).ToList();
        }

        /// <summary>
        /// Выбирает детали транзакций по id SuperAccount
        /// </summary>
        /// <param name="db">DbManager для выборки</param>
        /// <param name="sid">id суператрибута</param>
        /// <returns>Список деталей транзацкций</returns>
        protected List<TransactionDetail> SelectDetailsForSuperAccount(DbManager db, int sid)
        {
            // The document is matched on the detail's own from or to columns, not on the master's.
            return (from t in db.GetTable<TransactionDetail>()
                    where t.SuperAccountIdFrom == sid || t.SuperAccountIdTo == sid
                    select t).ToList();
        }
    }
}
