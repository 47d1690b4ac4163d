/*
 * Keeps ServicePointInfo rows that link a service point Id to an account stock Id and a type, and
 * loads service points with their stocks. Each link insert and delete first checks that the type
 * is CashDesk, Checkpoint or ProcatService. InsertDetail stores an unsaved stock through the
 * accessor that MapDictionary returns for its StockType and then adds the link. DeleteDetail
 * removes the link and then deletes the stock through that kind of accessor. The instance methods
 * pass their calls to Exec together with the DbManager-taking overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using Belvinix.Common;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Accounting;
using ScheduleType = Belvinix.Common.StockName;

namespace Belvinix.Core.Data.Access
{
    public abstract class ServicePointDetailAccessor : DataAccessor
    {
        /// <summary>
        /// Детали
        /// </summary>
        [TableName("ServicePointInfo")]
        public class ServicePointInfo
        {
            public int StockInfoId { get; set; }

            public int ServicePointId { get; set; }

            /// <summary>
            /// Declared as ScheduleType, which is an alias for StockName. Only the three values
            /// that CheckValidServicePointType admits are written here.
            /// </summary>
            public ScheduleType ServicePointType { get; set; }
        }

        /// <summary>
        /// The field is static, so all instances share one accessor, which Load uses to read
        /// stocks.
        /// </summary>
        private static AccountStockAccessor _accountStockAccessor =
            AccountStockAccessor.CreateInstance();

        public List<ServicePointInfo> SelectAll(DbManager db)
        {
            return db.GetTable<ServicePointInfo>().ToList();
        }

        public List<ServicePointInfo> SelectAll()
        {
            return this.Exec(SelectAll);
        }
        /**
         * 
         * Добавляет сток в ДБ
         * 
         * @param int $servicePointId - ид кассы
         * @param int $stockInfoId - ид сдлалки
         * @param ScheduleType $servicePointType - тип аккаунта (только три варианта (Cassa, Checkpoint, ProcatService))
         * 
         * @return int - кол-во добавленных записей
         *
         * */
        public int Insert(DbManager db, int servicePointId, int stockInfoId, ScheduleType servicePointType)
        {
            CheckValidServicePointType(servicePointType);

            // A matching row makes the call return 1, the same count a fresh insert reports.
            // Repeated calls therefore add no duplicate, and callers cannot tell whether a row was
            // actually added.
            if (db.GetTable<ServicePointInfo>().FirstOrDefault(
                @_ => @_.ServicePointId == servicePointId
                      && @_.StockInfoId == stockInfoId
                      && @_.ServicePointType == servicePointType) != null)
            {
                // already registered
                return 1;
            }

            return db.GetTable<ServicePointInfo>().Insert(
                () => new ServicePointInfo { ServicePointId = servicePointId, StockInfoId = stockInfoId, ServicePointType = servicePointType });
        }

        public int Insert(int servicePointId, int stockInfoId, ScheduleType servicePointType)
        {
            return this.Exec(Insert, servicePointId, stockInfoId, servicePointType);
        }

        public int Insert(ServicePoint servicePoint, AccountStock stock)
        {
            if (servicePoint == null)
            {
                throw new ArgumentNullException("servicePoint");
            }
            if (stock == null)
            {
                throw new ArgumentNullException("stock");
            }
            // Ids of zero or less are rejected, so this path links only objects that already have
            // positive Ids. InsertDetail, by contrast, accepts a stock with Id 0.
            if (servicePoint.Id <= 0)
            {
                throw new ArgumentException("servicePoint has wrong id");
            }
            if (stock.Id <= 0)
            {
                throw new ArgumentException("stock`s StockInfo has wrong id");
            }
            // ServicePoint.Convert turns SpType into the link type. DeleteDetail derives the type
            // differently, from the runtime type through MapDictionary.
            return Insert(servicePoint.Id, stock.Id, ServicePoint.Convert(servicePoint.SpType));
        }

        private static int Delete(DbManager db, int servicePointId, int stockInfoId, ScheduleType servicePointType)
        {
            CheckValidServicePointType(servicePointType);

            // Together the three filters match one exact link. The result is the number of rows
            // deleted, which is zero when nothing matched.
            return db.GetTable<ServicePointInfo>().Where(@_ => @_.ServicePointId == servicePointId)
                .Where(@_ => @_.StockInfoId == stockInfoId)
                .Where(@_ => @_.ServicePointType == servicePointType).Delete();
        }

        /// <summary>
        /// Сохранить детальную информацию для точки обслуживания, если она указана в
        /// информации для детализации
        /// </summary>
        /// <param name="servicePoint">Точка обслуживания</param>
        /// <param name="detailStock">Детализация для точки обслуживания</param>
        /// <returns>Кол-во сохраненных записей</returns>
        public static int InsertDetail(DbManager db, ServicePoint servicePoint, AccountStock detailStock)
        {
            if (servicePoint == null)
            {
                throw new ArgumentNullException("servicePoint");
            }
            if (detailStock == null)
            {
                throw new ArgumentNullException("detailStock");
            }
            ScheduleType servicePointType = ServicePoint.Convert(servicePoint.SpType);

            // When the owner Ids differ, the stock is re-parented to the service point's super
            // account before it is stored or linked.
            if (detailStock.Owner.Id != servicePoint.SuperAccount.Id)
            {
                detailStock.Owner = servicePoint.SuperAccount;
            }

            // A static method has no instance, so an accessor is created on the same DbManager to
            // reach the instance Insert and its duplicate check.
            ServicePointDetailAccessor dbAccessor = CreateInstance<ServicePointDetailAccessor>(db);
            // Id 0 marks a stock that is not yet stored. It is inserted first, and the link below
            // reads detailStock.Id after that insert.
            if (detailStock.Id == 0)
            {
                GetAccountStockAccessor(db, detailStock).SimpleInsert(detailStock);
            }
            return dbAccessor.Insert(db, servicePoint.Id, detailStock.Id, servicePointType);
        }

        private static ISimpleDataAccess GetAccountStockAccessor(DbManager db, AccountStock detailStock)
        {
            // Lookup is keyed by StockType. A type with no registered accessor raises
            // InvalidOperationException instead of returning null.
            ISimpleDataAccess accessor = MapDictionary.GetAccessorFor(detailStock.StockType, db);
            if (accessor == null)
            {
                throw new InvalidOperationException("Для стока " + detailStock.StockType + " не зарегистрирован аксессор");
            }

            return accessor;
        }

        public int InsertServicePointDetail<T>(T servicePoint, AccountStock detailStock) where T : ServicePoint
        {
            return this.Exec(InsertDetail, servicePoint, detailStock);
        }

        public List<T> SelectBySuperAccountId<T>(DbManager db, int id) where T : ServicePoint
        {
            // Rows are filtered by T's SpType code as well as by the super account Id, so only
            // service points of T's kind under that account come back.
            var spTypeCode = ServicePoint.GetSpTypeCode(typeof(T));
            return db.GetTable<T>()
                .Where(
                    _ => _.SuperAccount.Id == id
                    && _.SpType == spTypeCode
                ).ToList();
        }

        public void Load<T>([NotNull] DbManager db, [NotNull] T servicePoint) where T : ServicePoint
        {
            // One InitContext that shares the db's MappingSchema brackets both objects. The super
            // account's BeginMapping/EndMapping pair sits inside the service point's pair.
            var initContext = new BLToolkit.Reflection.InitContext();
            initContext.MappingSchema = db.MappingSchema;
            servicePoint.BeginMapping(initContext);

            // SuperAccount is replaced by a fresh read using its current Id, so it must already be
            // set with a valid Id before Load is called.
            servicePoint.SuperAccount = _superAccountAccessor.PlainSelectByKey(db, servicePoint.SuperAccount.Id);
            servicePoint.SuperAccount.BeginMapping(initContext);

            var stocks = _accountStockAccessor.SelectAll(db, servicePoint);
            // Each stock is given the reloaded super account as owner. The same stock objects then
            // go into both the service point's and the super account's AccountStocks.
            foreach (var stockInfo in stocks)
            {
                stockInfo.Owner = servicePoint.SuperAccount;
            }
            servicePoint.AccountStocks.AddRange(stocks);
            servicePoint.SuperAccount.AccountStocks.AddRange(stocks);
            servicePoint.SuperAccount.EndMapping(initContext);

            servicePoint.EndMapping(initContext);
        }
        
        private static void CheckValidServicePointType(ScheduleType servicePointType)
        {
            // Any value other than these three throws ArgumentException before the database is
            // touched.
            if (servicePointType != ScheduleType.CashDesk && servicePointType != ScheduleType.Checkpoint &&
                servicePointType != ScheduleType.ProcatService)
            {
                throw new ArgumentException("Expected servicePointType, equals CashDesk, Checkpoint or ProcatService, " +
                            "but was " + servicePointType);
            }
        }

        private static readonly SuperAccountAccessor _superAccountAccessor = SuperAccountAccessor.CreateInstance();

        internal int DeleteServicePointDetail<T>(T servicePoint, AccountStock detailStock) where T : ServicePoint
        {
            return this.Exec(DeleteDetail, servicePoint, detailStock);
        }

        internal static int DeleteDetail(DbManager db, ServicePoint servicePoint, AccountStock detailStock)
        {
            if (servicePoint == null)
            {
                throw new ArgumentNullException("servicePoint");
            }
            if (detailStock == null)
            {
                throw new ArgumentNullException("detailStock");
            }
            var servicePointType = MapDictionary.GetStockName(servicePoint.GetType());

            CheckValidServicePointType(servicePointType);

            // The link is deleted first and its count is discarded. The return value is what
            // SimpleDelete reports for the stock.
            Delete(db, servicePoint.Id, detailStock.Id, servicePointType);

            return GetAccountStockAccessor(db, detailStock).SimpleDelete(detailStock);
        }
    }
}
