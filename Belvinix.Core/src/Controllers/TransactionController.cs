/*
 * Turns a TransactionStack of queued stock moves into saved master transactions with their detail
 * rows, and applies the matching balance changes to the account stocks. Callers build the stack
 * with StartMasterTransaction, AddToStack or the OneSided and DoubleSided extensions, then call
 * ProvideTransaction. That call runs Init, Validate, Commit and then OnStackProcessed in that
 * order, and all of them share one ProvideTransactionContext. Commit saves owners, stocks, masters
 * and details inside one database transaction and reloads stock amounts afterwards.
 * OnStackProcessed may then feed prize sales back through ProvideTransaction as a new stack.
 */
namespace Belvinix.Core.Controllers
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using Belvinix.Common;
    using Belvinix.Common.Misc;
    using Belvinix.Common.Misc.Extensions.System;
    using Belvinix.Common.Misc.JetBrains.Annotations;
    using Belvinix.Core.Controllers.TransactionStuff;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Base;
    using Belvinix.Core.Data.Access.Misc;
    using Belvinix.Core.Data.Access.QueryObjects;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Misc;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Transactions;
    using Belvinix.Core.NotificationService;
    using Belvinix.Core.Seller;
    using Belvinix.Core.Transaction;

    using BLToolkit.Common;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;
    using BLToolkit.DataAccess;
    using BLToolkit.EditableObjects;
    using BLToolkit.Reflection;

    using ALVITIA.Common.Exceptions;

    using NLog;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Data.Model.SkiRules;
    using Belvinix.Core.Data.Model.PaidZones;
    using Belvinix.Core.Data.Model.Packets;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Ticket;
    using Belvinix.Core.Helpers;
    using Belvinix.Core.Data.Model.Procat;
    using Belvinix.Core.Data.Model.PlaceBooking;
    using AAASecurity.Authorization;
    using System.Data;
    #endregion

    public static class TransactionController
    {
        /// <summary>
        /// Guards ErrorMessageReporter.RegistredSources, which concurrent ProvideTransaction calls
        /// add to and remove from.
        /// </summary>
        private static readonly object ReportSourceSyncRoot = new object();

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region Public Methods
        /// <summary>
        /// Runs the whole pipeline on the caller's DbManager and returns the masters built from the
        /// stack. If db already has an open transaction, Commit works inside it and leaves the
        /// commit or rollback to the caller. The returned list includes any master built from an
        /// opening entry, even one with no details, but only masters that have details are saved
        /// and receive an Id. Prize stacks from OnStackProcessed are processed by the same call,
        /// but their masters are not in the returned list.
        /// </summary>
        public static List<MasterTransaction> ProvideTransaction([NotNull]DbManager db, [NotNull] TransactionStack tStack, bool doError = false)
        {
            if (tStack == null) throw new ArgumentNullException("tStack");
            if (db == null) throw new ArgumentNullException("db");

            #region ReportSource via Stack

            // Registers the stack as an error-report source while it is being processed. The
            // finally block removes it again, so it does not stay registered after a failure.
            TransactionStuff.TransactionReportSource tSource = new TransactionReportSource
                                                                   {
                                                                       Stack = tStack
                                                                   };
            try
            {
                lock (ReportSourceSyncRoot)
                {
                    ErrorMessageReporter.RegistredSources.Add(tSource);
                }

                #endregion

                // The context's TransTime is taken once here. InsertTransaction uses it for any
                // master whose own TransTime is still unset.
                ProvideTransactionContext cxt = new ProvideTransactionContext
                {
                    Stack = tStack,
                    TransTime = DateTimeExtensions.Now
                };
                // The order matters. Init creates the master list and queries that Commit fills,
                // and Validate must reject a bad stack before Commit writes anything.
                Init(db, cxt);
                Validate(cxt);
                Commit(db, cxt, doError);

                // Runs only after Commit has returned without an exception. A failed commit
                // therefore never triggers any prize sales.
                OnStackProcessed(db, cxt);
                return cxt.Masters;
            }
            finally
            {
                lock (ReportSourceSyncRoot)
                {
                    ErrorMessageReporter.RegistredSources.Remove(tSource);
                }
            }
        }

        /// <summary>
        /// Looks for active processing rules whose prize category matches an active account stock
        /// of each new master's service point. CheckTransactionProcessingRule.Satisfied then
        /// filters those rules for the master, and each rule it returns sells its prize good into a
        /// fresh stack. If anything was added, that stack goes through the full ProvideTransaction
        /// pipeline on the same DbManager, which can in turn run this method again for its own
        /// masters.
        /// </summary>
        private static void OnStackProcessed(DbManager db, ProvideTransactionContext cxt)
        {
            var trprs = BLToolkit.DataAccess.DataAccessor<TransactionProcessingRule,
                TransactionProcessingRuleAccessor>.CreateInstance().SelectActive(db);
            // The new stack takes the current place from the processed stack, so prize masters
            // without an explicit place get the same Place.
            TransactionStack newStack = new TransactionStack() { CurrentPlace = cxt.Stack.CurrentPlace };
            for (int i = 0; i < cxt.Masters.Count; i++)
            {
                var mt = cxt.Masters[i];

                var ruels = CheckTransactionProcessingRule.Satisfied(
                    trprs.Where(_ => mt.ServicePoint.AccountStocks.OfType<AccountStock>()
                        .Any(a => a.IsActive && a.StockCategory.Id == _.PrizeCategoryId)), db, mt, true);

                foreach (var item in ruels)
                {
                    TransactionStackBuilder.Default.Sell(
                        item.PrizeGoodStockType, newStack, CheckTransactionProcessingRule.ToResolver(item, mt));
                }
            }

            if (newStack.Count > 0)
                ProvideTransaction(db, newStack);
        }

        /// <summary>
        /// Convenience overload that opens its own DbManager and disposes it after the call. With
        /// no ambient transaction on that connection, Commit opens and commits a local one.
        /// </summary>
        public static List<MasterTransaction> ProvideTransaction([NotNull]TransactionStack stack, bool doError = false)
        {
            using (var db = new DbManager())
            {
                return ProvideTransaction(db, stack);
            }
        }

        /// <summary>
        /// Queues a one-sided move with no service point. This only works if the stack already has
        /// entries, because AddToStack needs a service point to open a master automatically.
        /// </summary>
        public static void OneSided([NotNull] this TransactionStack stack, AccountStock from, AccountStock to, decimal amount)
        {
            AddToStack(stack, null, TransactionType.OneSided, from, to, amount);
        }

        /// <summary>
        /// Queues a two-sided move with no service point. As with OneSided, the stack must already
        /// contain an opening entry, otherwise AddToStack throws ArgumentNullException for sp.
        /// </summary>
        public static void DoubleSided([NotNull] this TransactionStack stack, AccountStock from, AccountStock to, decimal amount)
        {
            AddToStack(stack, null, TransactionType.DoubleSided, from, to, amount);
        }

        /// <summary>
        /// Добавить перемещение в стек.
        /// </summary>
        /// <param name="stack">Стек для форимирования сложного перемещения.</param>
        /// <param name="sp">Точка обслуживания.</param>
        /// <param name="type">Тип перемещения: с указанием или нет контрагентов.</param>
        /// <param name="from">Откудова перемещаем.</param>
        /// <param name="to">Куда перемещаем.</param>
        /// <param name="amount">Сколько перемещаем.</param>
        /// <param name="operationTime">Время перемещения.</param>
        /// <param name="isOffline">Перемещение было проведено не в сети.</param>
        /// <param name="isAllowChanges">Показывает необходимость изменения количества у стока перемещения. Обычно от этого элемента отказываются при загузске из офлайна.</param>
        public static void AddToStack([NotNull]TransactionStack stack, ServicePoint sp, TransactionType type, [CanBeNull]AccountStock from, [CanBeNull]AccountStock to, decimal amount, DateTime operationTime = default(DateTime), bool isOffline = false, bool isAllowChanges = true, PriceStack priceStack = null, PriceContext priceContext = null)
        {
            // The default DateTime acts as "not given". For example, a call without operationTime
            // is stamped with DateTimeExtensions.Now.
            if (operationTime == default(DateTime))
                operationTime = DateTimeExtensions.Now;

            // The first entry of a stack must open a master. If it does not, one is opened
            // automatically: the seller and buyer are the owners of from and to, falling back to
            // stack.From and stack.To when a side is null. A service point is required only in
            // this case.
            if (stack.Count == 0 && type != TransactionType.OpenMasterTransaction)
            {
                SuperAccount ms = from != null ? from.Owner : stack.From;
                SuperAccount mb = to != null ? to.Owner : stack.To;
                if (sp == null) throw new ArgumentNullException(nameof(sp));
                StartMasterTransaction(stack, sp, ms, mb, null, operationTime, isOffline);
            }

            AccountStock sFrom;
            AccountStock sTo;

            // Only OneSided, DoubleSided, Linked, InsertOrUpdate and TransactionUpdate are
            // accepted here. Passing OpenMasterTransaction reaches the default branch and throws,
            // so masters must be opened with StartMasterTransaction.
            switch (type)
            {
                // A one-sided move needs exactly one side. For example, from = null and to = X
                // stores X as the destination, while two nulls or two non-nulls throw.
                case TransactionType.OneSided:
                    if (from == null && to != null)
                    {
                        sFrom = null;
                        sTo = to;
                    }
                    else if (from != null && to == null)
                    {
                        sFrom = from;
                        sTo = null;
                    }
                    else if (to == null && from == null)
                    {
                        throw new InvalidOperationException("OneSided Transaction is declared, but both source and destination accountstocks has NULL value");
                    }
                    else
                    {
                        throw new InvalidOperationException("OneSided Transaction is declared, but both source and destination accountstocks has NOT null value");
                    }
                    break;
                case TransactionType.DoubleSided:
                    // Two nulls also compare equal, so DoubleSided with both sides null fails here
                    // as well.
                    if (from == to)
                        throw new InvalidOperationException("Стоки источника и приемника совпадают: " + from);

                    sFrom = from;
                    sTo = to;
                    break;
                case TransactionType.Linked:
                    sFrom = from;
                    sTo = to;
                    break;
                // Both update types touch only the from stock. Validate rechecks the same shape
                // for InsertOrUpdate.
                case TransactionType.InsertOrUpdate:
                case TransactionType.TransactionUpdate:
                    if (from == null)
                        throw new InvalidOperationException("from should be declared");

                    if (to != null)
                        throw new InvalidOperationException("to should be null");

                    sFrom = from;
                    sTo = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Добавление транзакции для выполнения
            stack.Add(sp, type, sFrom, sTo, amount, operationTime, isOffline, isAllowChanges, priceStack, priceContext);
        }

        /// <summary>
        /// Начать мастер транзакцию.
        /// </summary>
        /// <param name="transactionStack">Стек мастер-транзакций.</param>
        /// <param name="sp">Точка обслуживания.</param>
        /// <param name="seller">Сторона продавца.</param>
        /// <param name="payer">Сторона покупателя.</param>
        /// <param name="place">Точка, где проводится это перемещение. Если не задано - используется place из стека транзкций.</param>
        /// <param name="operationTime">Время начала транзакции. Если не задано - используется текущее время.</param>
        /// <param name="isOffline">Является ли данное перемещение оффлайновым.</param>
        /// <param name="checkDetailId">Номер чека, по которому было сформрована транзакция. Если не задано - null.</param>
        /// <param name="goods">Связанный с транкзакцией товар. Морда заказов ждет его для печати.</param>
        public static void StartMasterTransaction(TransactionStack transactionStack, ServicePoint sp, SuperAccount seller, SuperAccount payer, Geography place = null, DateTime operationTime = default(DateTime), bool isOffline = false, int? checkDetailId = null, ICheckDetailId goods = null)
        {
            // Shares the "default means now" rule with AddToStack.
            if (operationTime == default(DateTime))
                operationTime = DateTimeExtensions.Now;

            // The opening entry has no stocks and amount 0. Its place falls back to the stack's
            // CurrentPlace when none is given.
            var ti = new TransactionInfo(sp, null, null, 0, place ?? transactionStack.CurrentPlace,
                                         TransactionType.OpenMasterTransaction, seller, payer, operationTime,
                                         isOffline);
            // Stores the parties on the stack as well. AddToStack and PrepareMasterTransaction use
            // them later as fallbacks when an entry's own accounts are missing.
            transactionStack.From = seller;
            transactionStack.To = payer;
            ti.CheckDetailId = checkDetailId;
            ti.Goods = goods;
            transactionStack.Add(ti);
        }

        /// <summary>
        /// Does nothing when licensing is disabled. Otherwise it checks, in order, that the license
        /// service answers, that a license can be queried when one is required, and that a pass can
        /// be taken. A null transactionInfo counts as a pass. Each failed check is logged and
        /// raised as SoftwareLicenseTerminateException with a user message.
        /// </summary>
        public static void ValidateSoftwareLicense(TransactionInfo transactionInfo = null)
        {
            if (!SoftwareLicensing.Instance.IsEnabled)
                return;

            try
            {
                string error;
                if (!SoftwareLicensing.Instance.Echo(out error))
                {
                    _logger.Error(error);
                    throw new SoftwareLicenseTerminateException(error, MessageHelper.SoftwareLicenseError(error));
                }

                if (SoftwareLicensing.Instance.LicenseRequired)
                {
                    if (!SoftwareLicensing.Instance.ConnectAndQueryLicense(out error))
                    {
                        _logger.Error(error);
                        throw new SoftwareLicenseTerminateException(error, MessageHelper.SoftwareLicenseError(error));
                    }
                }

                if (transactionInfo?.IsPass ?? true)
                {
                    if (!SoftwareLicensing.Instance.RequirePass(out error))
                    {
                        _logger.Error(error);
                        throw new SoftwareLicenseTerminateException(error, MessageHelper.SoftwareLicenseNotEnoughPasses(error));
                    }
                }
            }
            catch (SoftwareLicenseTerminateException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "");
                throw new SoftwareLicenseTerminateException(Properties.Resources.TransactionController_ValidateSoftwareLicense_Error + ex.Message, Properties.Resources.TransactionController_ValidateSoftwareLicense_Error2, ex);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Lock held for the whole of ValidateMasterTransaction, so only one thread validates a
        /// group at a time.
        /// </summary>
        private static readonly object _syncTranInfo = new object();
        /// <summary>
        /// Cached by the UserDomainName property.
        /// </summary>
        private static string _userDomainName;
        /// <summary>
        /// Set once reading the current user from AuthorizationManager has thrown. From then on,
        /// PrepareMasterTransaction no longer tries to read it for the rest of the process.
        /// </summary>
        private static bool _noUser;

        /// <summary>
        /// Used by Commit to insert owners that are not yet in the database.
        /// </summary>
        private static readonly SuperAccountAccessor _superAccountAccessor =
            StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance();

        /// <summary>
        /// Stock types treated as goods by the price check in ValidateMasterTransaction.
        /// </summary>
        private static readonly StockName[] GoodsStockNames =
            new[] {
                StockName.Goods,
                StockName.SellerGoodsStock,
                StockName.SkiroomGoodsStock,
                StockName.ProcatDataEntity
            };
        #endregion

        /// <summary>
        /// Caches the domain name and falls back to the machine name if reading it throws. An empty
        /// value is not cached, so it is read again on the next call. PrepareMasterTransaction
        /// joins it with the user name as "domain@user" for MasterTransaction.UserId.
        /// </summary>
        private static string UserDomainName
        {
            get
            {
                if (string.IsNullOrEmpty(_userDomainName))
                {
                    try
                    {
                        _userDomainName = Environment.UserDomainName;
                    }
                    catch (Exception)
                    {
                        _userDomainName = Environment.MachineName;
                    }
                }
                return _userDomainName;
            }
        }

        #region Private Methods
        /// <summary>
        /// Creates the containers that Commit fills: the master list, an identity-returning insert
        /// query for masters and an insert query for details.
        /// </summary>
        private static void Init(DbManager db, ProvideTransactionContext cxt)
        {
            cxt.Masters = new List<MasterTransaction>();
            cxt.MasterQuery = new AutoIncrQuery<MasterTransaction>(db);
            cxt.DetailQuery = new SqlQuery<TransactionDetail>(db);
        }

        /// <summary>
        /// Requires the first entry to have NextMasterTransaction set. Each entry with that flag
        /// closes the group collected so far, which is then validated as one master. The first call
        /// sees an empty list, which ValidateMasterTransaction simply ignores, and the final group
        /// is checked after the loop.
        /// </summary>
        private static void Validate(ProvideTransactionContext cxt)
        {
            if (cxt.Stack.Count > 0 && !cxt.Stack.First().NextMasterTransaction)
                throw new Exception("First transactioninfo must have NextMasterTransaction==true");

            List<TransactionInfo> mtDetails = new List<TransactionInfo>(cxt.Stack.Count);
            foreach (TransactionInfo transactionInfo in cxt.Stack)
            {
                if (transactionInfo.NextMasterTransaction)
                {
                    ValidateMasterTransaction(mtDetails);
                    mtDetails.Clear();
                }

                // Negative amounts are allowed only for InsertOrUpdate entries, which write a
                // stock rather than move an amount.
                if (transactionInfo.Amount < 0 && transactionInfo.TransactionType != TransactionType.InsertOrUpdate)
                    throw new InvalidOperationException(string.Format("Количество должно быть неотрицательным: {0}, {1}",
                                                                      (transactionInfo.From ?? transactionInfo.To).Name,
                                                                      transactionInfo.Amount));

                // Rechecks the shape each type requires, since entries may have been added to the
                // stack directly without AddToStack.
                switch (transactionInfo.TransactionType)
                {
                    case TransactionType.DoubleSided:
                        if ((transactionInfo.From == null) || (transactionInfo.To == null))
                            throw new ArgumentNullException("TransactionInfo.From or TransactionInfo.To");
                        break;
                    case TransactionType.OneSided:
                        if ((transactionInfo.From == null && transactionInfo.To == null)
                            || (transactionInfo.From != null && transactionInfo.To != null))
                            throw new ArgumentNullException("TransactionInfo.From and TransactionInfo.To is null");
                        break;
                    case TransactionType.InsertOrUpdate:
                        if (transactionInfo.From == null)
                            throw new ArgumentException("В транзакции InsertOrUpdate не заполнен From");
                        if (transactionInfo.To != null)
                            throw new ArgumentException("В транзакции InsertOrUpdate заполнен To");
                        break;
                    case TransactionType.Linked:
                    case TransactionType.TransactionUpdate:
                    case TransactionType.OpenMasterTransaction:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                mtDetails.Add(transactionInfo);
            }
            ValidateMasterTransaction(mtDetails);
        }

        /// <summary>
        /// Checks one master's entries. No entry other than the opening one may lack both stocks,
        /// and the group must contain exactly one OpenMasterTransaction. At most one goods item may
        /// be moved, payment data must be present for goods sold for money, and a goods move across
        /// the operatable boundary needs a matching payment.
        /// </summary>
        private static void ValidateMasterTransaction(List<TransactionInfo> mtDetails)
        {
            lock (_syncTranInfo)
            {
                if (mtDetails.Count == 0)
                    return;

                // проверка на пустые стоки
                bool empties = mtDetails.Any(
                    a =>
                    a.TransactionType != TransactionType.OpenMasterTransaction && a.From == null
                    && a.To == null);
                if (empties)
                    throw new InvalidMasterTransactionException("Транзакция с пустыми перемещениями в деталях!");

                // проверка на несколько открытий
                int opcount = mtDetails.Count(a => a.TransactionType == TransactionType.OpenMasterTransaction);
                if (opcount > 1)
                    throw new InvalidMasterTransactionException("Транзакция с несколькими мастер транзакциями");
                if (opcount != 1)
                    throw new InvalidMasterTransactionException("Транзакция без открытия мастер транзакциями");

                // Проверка на то что товара перемещается 1шт 
                // 1. группировка по категории (и типу, если будет) всего товара
                var groupby = mtDetails.
                    Select(i => new { i, ms = i.From ?? i.To }).
                    Where(a => a.ms != null && a.ms.StockType.IsGood() && !(a.ms is ISubCategoriedAccountStock)).
                    GroupBy(a => new CompoundValue(a.ms.StockCategory.Id, a.ms.StockType.Measure(), a.ms.Owner), a => a.ms).
                    Select(gr => new { Stocks = gr.ToList(), Count = gr.Count() });

                // Генерируем исключение для тех групп, в которых больше одного АС
                var list = groupby.Where(a => a.Count > 1).SelectMany(a => a.Stocks).ToList();
                ThrowDetailsValidation(list, "list");

                // 2. группировка по категории субстока
                // Попутно генерирование групп с подкатегорией
                var groupby2 = mtDetails.
                    Select(i => new { i, ms = i.From ?? i.To }).//любое перемещение
                    Select(a => new { a, substock = a.ms as ISubCategoriedAccountStock }).
                    // стоки с подкатегориями, объединение с соответствующими Parent у 
                    // которых IsNotCommitted или ищем в Owner
                    Select(a => new
                    {
                        a,
                        stockToCheck = //Проверка родительского стока
                            a.substock == null ? a.a.ms :
                            a.substock.Parent.IsNotCommitted ?
                            a.substock.Parent :
                            a.a.ms.Owner.AccountStocks.Get<AccountStock>(a.substock.Parent.Id)
                        // Нужен сток, к которому будет производиться запись, в базу. Поэтому if
                    }).
                    Where(a => a.stockToCheck != null && a.stockToCheck.StockType.IsGood()).
                    // группировка
                    GroupBy(a => a.stockToCheck.StockCategory.Id, a => a.stockToCheck).
                    Select(gr => new { Stocks = gr.ToList(), Count = gr.Count() });

                // Takes one stock per category group. The check fails if two or more distinct
                // goods categories appear. For example, goods of categories 3 and 8 in one master
                // give a list of 2 and throw.
                var list3Count = groupby2.Select(a => a.Stocks.FirstOrDefault())
                    .Where(a => a != null).ToList();
                ThrowDetailsValidation(list3Count, "list3");

                // When the group moves goods-named stocks through DoubleSided or Linked entries,
                // every two-sided money move in it must carry both PriceContext and PriceStack.
                var moneyInfos = mtDetails.Where(a => a.TransactionType == TransactionType.DoubleSided && (a.From is Money || a.To is Money)).ToList();
                var gTypes = new[] { TransactionType.DoubleSided, TransactionType.Linked };
                var tinfos = mtDetails.Where(a => gTypes.Contains(a.TransactionType) && GoodsStockNames.Contains(a.From.StockType)).ToList();
                if (tinfos.Count > 0 && (moneyInfos.FirstOrDefault(a => a.PriceContext == null || a.PriceStack == null) != null))
                {
                    throw new InvalidMasterTransactionException("Для перемещения денег должны быть заполнены PriceContext и PriceStack");
                }

                // Selects moves whose two accounts differ in IsOperatable, meaning one side is
                // operatable and the other is not.
                Func<TransactionInfo, bool> isLinkedOrDouble = a => (new[] { TransactionType.DoubleSided, TransactionType.Linked }).Contains(a.TransactionType)
                    && a.FromSuperAccount != null && a.ToSuperAccount != null
                    && ((a.FromSuperAccount.IsOperatable != a.ToSuperAccount.IsOperatable));

                // Moves that hand out inventory, zero-amount rental category stocks, zone visits,
                // zero-amount zone time or an organisation's packets. These are not counted as
                // goods that need payment.
                Func<TransactionInfo, bool> isInventoryGive = a => (
                        a.From is InventoryBase ||
                        (a.From is ProcatCategoryStock && a.Amount == 0))
                    || a.From is PaidZoneVisit || (a.From is PaidZoneTime && a.Amount == 0)
                    || (a.From is Packet && a.From.Owner.IsOrganization);

                // Booking stocks are judged by their parent's type through GetUnderlyingStockName.
                // A goods move across the boundary without any payment move across it rejects the
                // master.
                bool hasGoodTransaction = mtDetails.FirstOrDefault(a => isLinkedOrDouble(a) && !isInventoryGive(a) && GetUnderlyingStockName(a.From ?? a.To).IsGood()) != null;
                bool hasCashTransaction = mtDetails.FirstOrDefault(a => isLinkedOrDouble(a) && GetUnderlyingStockName(a.From ?? a.To).IsPay()) != null;
                if (hasGoodTransaction && !hasCashTransaction)
                {
                    throw new InvalidMasterTransactionException("Не должно быть перемещений товаров без оплат");
                }
            }
        }

        /// <summary>
        /// For an anonymous booking stock, returns the type of its parent as found among the
        /// owner's stocks. If the parent is not found there, or for any other stock, it returns the
        /// stock's own type.
        /// </summary>
        private static StockName GetUnderlyingStockName(AccountStock accountStock)
        {
            AnonimousBookingAccountStock booking = accountStock as AnonimousBookingAccountStock;
            if (booking != null)
            {
                AccountStock parent = booking.Owner.AccountStocks.Get<AccountStock>(booking.Parent.Id);
                if (parent != null)
                    return parent.StockType;
            }

            return accountStock.StockType;
        }

        /// <summary>
        /// Проверка списка стоков, что их по одному в списке.
        /// </summary>
        /// <param name="list">Список для проверки</param>
        private static void ThrowDetailsValidation(List<AccountStock> list, string throwAdditionalInfo = "")
        {
            // A list of one or none passes. Otherwise the message lists every stock's name,
            // category Id, type and Id, followed by the tag of the check that failed.
            if (list.Count > 1)
            {
                StringBuilder sb = new StringBuilder();
                int count = list.Count;
                foreach (AccountStock item in list)
                {
                    sb.AppendFormat("{2} (CategoryId={1}), StockName={0}, Id={3}", item.StockType, item.StockCategory.Id, item.StockCategory.Name, item.Id);
                }
                string exstr = "В мастер-транзакции допускается перемещение не более одного товара. " +
                    $"Найдено {count}: {sb}";
                throw new InvalidMasterTransactionException($"{exstr} : {throwAdditionalInfo}");
            }
        }

        /// <summary>
        /// Writes the validated stack in stages. New owners are inserted first, then master and
        /// detail objects are built and the details validated. Next, stock save actions are
        /// collected and sorted, and balances are changed and stocks saved. After that come the
        /// masters and details, the post actions and the commit. Work that must follow a successful
        /// commit runs only after it. In every case, the finally block reloads the amounts of
        /// committed stocks from the database.
        /// </summary>
        private static void Commit(
            DbManager db,
            ProvideTransactionContext cxt,
            bool doError)
        {
            // The transaction is begun, committed and rolled back here only if this method opened
            // it. A transaction started by the caller is left to the caller.
            bool localTransaction = db.Transaction == null;

            try
            {
                if (localTransaction)
                {
                    // Начало локальной транзакции.
                    // Ставим чтение зафиткированных данных
                    db.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                List<StockAction> stockActions = new List<StockAction>(cxt.Stack.Count * 2);

                // запись во временное хранилище, т.к. нужна проверка на повторы
                HashSet<SuperAccount> sadds = new HashSet<SuperAccount>();
                foreach (TransactionInfo transactionInfo in cxt.Stack)
                {
                    AccountStock sFrom = transactionInfo.From;
                    AccountStock sTo = transactionInfo.To;

                    // в акк.сбке добавляем владельца
                    if (sFrom != null && sFrom.Owner.IsNotCommitted && !sadds.Contains(sFrom.Owner))
                    {
                        sadds.Add(sFrom.Owner);
                        _superAccountAccessor.Insert(db, sFrom.Owner);
                    }
                    if (sTo != null && sTo.Owner.IsNotCommitted && !sadds.Contains(sTo.Owner))
                    {
                        sadds.Add(sTo.Owner);
                        _superAccountAccessor.Insert(db, sTo.Owner);
                    }
                }

                // цикл подготовки проводок
                foreach (TransactionInfo transactionInfo in cxt.Stack)
                {
                    // пропуск только если это обновление стока
                    if (transactionInfo.TransactionType == TransactionType.InsertOrUpdate ||
                        transactionInfo.TransactionType == TransactionType.TransactionUpdate)
                        continue;

                    if (transactionInfo.NextMasterTransaction)
                        PrepareMasterTransaction(cxt, transactionInfo);
                    else
                        PrepareTransactionDetails(cxt, transactionInfo);
                }

                // Вторым циклом проверяются перемещения в стеке
                foreach (TransactionInfo transactionInfo in cxt.Stack)
                {
                    ValidateTransactionDetail(db, transactionInfo);
                }

                // состав группы определен, значит можно начать процессинг
                // какие-то стоки нужно писать какие-то нужно апдейтить, можно объединить эти
                // две группы в одну, а отличие на уровне кода ядра

                // третий цикл: собираются действия по сохранению или обновлению.
                foreach (TransactionInfo transactionInfo in cxt.Stack)
                {
                    ProcessAction(transactionInfo, stockActions);
                }

                // сортировка, чтобы правильно сохранять изменения. Т.к. перемещения могут идти в любых комбинациях.
                // Для следующего цикла это не важно, т.к. это более глобальная операция
                stockActions.Sort(StockAction.Comparer.Instance);

                // четвертый цикл: сохранения и обновления
                List<TransactionInfo> transacted = new List<TransactionInfo>(cxt.Stack.Count);

                stockActions.ForEach(a =>
                {
                    // изменение баланса с проверкой на соответствующие правила
                    if (!transacted.Contains(a.Info))
                    {
                        transacted.Add(a.Info);
                        Transact(a.Info);
                    }
                    
                    // Runs on every action before it is saved, so a changed Code on a committed
                    // Inventory is rolled back before the stock is written.
                    КОСТЫЛЬ_InventoryCodeChangeCheck(cxt, a);
                    SaveAction(db, a);
                });

                // Masters and details are inserted only after all stocks are saved. The post
                // actions and additional database actions then run on the same connection before
                // the commit.
                InsertTransaction(cxt, db);
                cxt.Stack.PostTransactionActions.ForEach(a => a.Invoke());
                foreach (var act in cxt.Stack.AdditionalDbActions)
                    act.Invoke(db);

                // When doError is set, a DataException is raised here, after every write but
                // before the commit, so the rollback path runs.
                if (doError)
                {
                    throw new BLToolkit.Data.DataException("Oops, it is a fake data exception, lets imagine thet SQL Server is out od duty!");
                }
                if (localTransaction)
                {
                    db.CommitTransaction();
                }

                // These steps run only after a successful commit: notification, removal of linked
                // stocks from their source accounts, storing the masters on the stack, accepting
                // in-memory changes and counting passes.
                SkiNotificationClient.Notify(cxt.Masters);
                RemoveLinkedFromSource(transacted);
                cxt.Stack.MasterTransactions = cxt.Masters;
                cxt.Stack.AcceptAllChanges();
                IncrementPackets(cxt.Stack);
            }
            catch (Exception)
            {
                if (localTransaction)
                {
                    db.RollbackTransaction();
                }

                throw;
            }
            finally
            {
                // Runs on success and failure alike. After a rollback it resets the in-memory
                // amounts of committed stocks to the database values.
                LoadAmounts(db, cxt.Stack);
            }
        }

        /// <summary>
        /// Increments the license pass counter once for each IsPass entry in the stack. For
        /// example, a stack with three pass entries adds three. Errors are swallowed, so counting
        /// never fails an already committed transaction.
        /// </summary>
        private static void IncrementPackets(TransactionStack stack)
        {
            if (!SoftwareLicensing.Instance.IsEnabled)
                return;
            try
            {
                int count = stack.Count(a => a.IsPass);
                for (int i = 0; i < count; i++)
                {
                    SoftwareLicensing.Instance.IncrementPass();
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch { }
        }

        /// <summary>
        /// After a successful commit, removes the source stock of each Linked entry from its source
        /// account's stock collection.
        /// </summary>
        private static void RemoveLinkedFromSource(List<TransactionInfo> transacted)
        {
            for (int i = 0; i < transacted.Count; i++)
            {
                TransactionInfo tInfo = transacted[i];
                if (tInfo.TransactionType == TransactionType.Linked)
                {
                    // при отлинковке требуется удалять в исходной учетной записи
                    tInfo.FromSuperAccount.AccountStocks.Remove(tInfo.From);
                }
            }
        }

        /// <summary>
        /// КОСТЫЛЬ! Добавлено чтобы не менялись коды идентификаци инвентаря
        /// </summary>
        private static void КОСТЫЛЬ_InventoryCodeChangeCheck(ProvideTransactionContext cxt, StockAction act)
        {
            Inventory it = act.ActionStock as Inventory;
            if (it is null)
            {
                return;
            }

            if (it.IsNotCommitted)
            {
                return;
            }

            bool isDirty = it.IsDirtyMember(nameof(it.Code));
            if (!isDirty)
            {
                return;
            }

            string newval = it.Code;
            // Rejecting the member change brings back the previous value, so the new value must be
            // read before this call and the old one after it.
            it.RejectMemberChanges(nameof(it.Code));
            string oldval = it.Code;

            StringBuilder sb = new();
            sb.AppendFormat(" Попытка изменить код инвентаря #{2}: {0} вместо {1}", newval, oldval, it.Id);
            sb.AppendLine();
            sb.AppendLine(" Об инвентаре:" + it);
            sb.AppendLine(" Стек транзакций:");
            for (int i1 = 0; i1 < cxt.Stack.Count; i1++)
            {
                TransactionInfo a2 = cxt.Stack[i1];
                sb.AppendFormat("  {0}.{1} F:{2} ({5}); T:{3} ({6}); A:{4}", i1, a2.TransactionType, a2.From, a2.To, a2.Amount, a2.From?.Id ?? -1, a2.To?.Id ?? -1);
                sb.AppendLine();
            }
            sb.AppendLine("Попытка отклонена.");

            ErrorMessageReporter c2 = new ErrorMessageReporter(sb.ToString(), null, true, true);
            c2.Save();
        }

        /// <summary>
        /// Insert actions were chosen before any saving began, so the stock's committed state is
        /// checked again here. A stock that is already committed by now is updated instead of
        /// inserted.
        /// </summary>
        private static void SaveAction(DbManager db, StockAction a)
        {
            switch (a.Type)
            {
                case StockAction.ActionType.Insert:
                    if (a.ActionStock.IsNotCommitted)
                        Insert(a.ActionStock, a.Info, db);
                    else
                        Update(a.ActionStock, a.Info, db);
                    break;
                case StockAction.ActionType.Update:
                    Update(a.ActionStock, a.Info, db);
                    break;
                case StockAction.ActionType.InsertOrUpdate:
                    InsertOrUpdate(db, a.ActionStock);
                    break;
                default:
                    throw new InvalidOperationException($"Неизвестный тип операции со стоком: {a.Type}");
            }
        }

        /// <summary>
        /// Для продажи подходить не будет, т.к. товар нужно еще указать, что идет продажа товара.
        /// </summary>
        /// <param name="transInfo"></param>
        /// <param name="actions"></param>
        private static void ProcessAction(TransactionInfo transInfo, ICollection<StockAction> actions)
        {
            AccountStock sFrom = transInfo.From;
            AccountStock sTo = transInfo.To;

            switch (transInfo.TransactionType)
            {
                case TransactionType.OneSided:
                    if (sFrom != null)
                    {
                        actions.Add(new StockAction(sFrom, transInfo,
                                                    sFrom.IsNotCommitted ? StockAction.ActionType.Insert : StockAction.ActionType.Update));
                    }
                    if (sTo != null)
                    {
                        actions.Add(new StockAction(sTo, transInfo,
                                                    sTo.IsNotCommitted ? StockAction.ActionType.Insert : StockAction.ActionType.Update));
                    }
                    break;
                case TransactionType.DoubleSided:
                    if (sFrom.IsNotCommitted)
                    {
                        actions.Add(new StockAction(sFrom, transInfo, StockAction.ActionType.Insert));
                    }
                    else
                    {
                        actions.Add(new StockAction(sFrom, transInfo, StockAction.ActionType.Update));
                    }

                    if (sTo.IsNotCommitted)
                    {
                        actions.Add(new StockAction(sTo, transInfo, StockAction.ActionType.Insert));
                        if (!sTo.IsOwnerValid)
                            sTo.Owner.AccountStocks.Add(sTo);
                    }
                    else
                    {
                        actions.Add(new StockAction(sTo, transInfo, StockAction.ActionType.Update));
                    }

                    break;
                case TransactionType.Linked:
                    ((AccountStockBase)sFrom).Owner.AccountStocks.Remove(sFrom);
                    actions.Add(new StockAction(sTo, transInfo, StockAction.ActionType.Update));
                    break;
                case TransactionType.InsertOrUpdate:
                    actions.Add(new StockAction(sFrom, transInfo, StockAction.ActionType.InsertOrUpdate));
                    break;
                case TransactionType.TransactionUpdate:
                    actions.Add(new StockAction(sFrom, transInfo, StockAction.ActionType.Update));
                    break;
                case TransactionType.OpenMasterTransaction:
                    //Это открытие мастер транзакции. Никаких изменений не происходит.
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Обработка движения.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="transactionInfo"></param>
        private static void ValidateTransactionDetail(DbManager db, TransactionInfo transactionInfo)
        {
            AccountStock sFrom = transactionInfo.From;
            AccountStock sTo = transactionInfo.To;
            switch (transactionInfo.TransactionType)
            {
                case TransactionType.DoubleSided:
                    if (LinkedAttribute.IsLinked(sFrom))
                        throw new InvalidOperationException(
                            "Неверное поведение объекта ProvideTransaction: тип стока-источника (StockFrom) является LinkedStock, тип " +
                            transactionInfo.TransactionType);

                    if (LinkedAttribute.IsLinked(sTo))
                        throw new InvalidOperationException(
                            "Неверное поведение объекта ProvideTransaction: тип стока-приемника (StockTo) является LinkedStock, тип " +
                            transactionInfo.TransactionType);
                    break;
                case TransactionType.Linked:
                    if (!LinkedAttribute.IsLinked(sFrom))
                        throw new InvalidOperationException("Тип стока-источника не является LinkedStock");

                    if (sTo == null)
                        throw new InvalidOperationException("Cток-приемник не должен быть null");

                    var ac = MapDictionary.GetAccessorFor(sTo.GetType(), db);
                    AccountStock stock = (AccountStock)ac.SimpleSelectByKey(db, sTo.Id);
                    if (stock.Owner.Id != sFrom.Owner.Id)
                    {
                        string exstring = $"Перемещение невозможно, так как цель перемещения уже была перемещена (от {sFrom.Owner.Id} к {stock.Owner.Id}).";
                        throw new StockNotFoundException(exstring);
                    }
                    break;
                case TransactionType.OneSided:
                case TransactionType.InsertOrUpdate:
                case TransactionType.TransactionUpdate:
                case TransactionType.OpenMasterTransaction:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Подготовка мастер-транзакции.
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="openingDetail"></param>
        private static void PrepareMasterTransaction(ProvideTransactionContext cxt, [NotNull]TransactionInfo openingDetail)
        {
            if (openingDetail == null) throw new ArgumentNullException(nameof(openingDetail));
            if (!openingDetail.NextMasterTransaction)
                throw new ArgumentException(nameof(openingDetail));

            if (openingDetail.ServicePoint == null)
                throw new ArgumentNullException("openingDetail.ServicePoint");

            var mt = TypeAccessor.CreateInstance<MasterTransaction>();

            var fromAcc = openingDetail.FromSuperAccount ?? cxt.Stack.From;
            var toAcc = openingDetail.ToSuperAccount ?? cxt.Stack.To;

            mt.SuperAccountFrom = fromAcc == null ? 0 : fromAcc.Id;
            mt.SuperAccountTo = toAcc == null ? 0 : toAcc.Id;
            mt.TransTime = openingDetail.Time;
            mt.UserId = UserDomainName + "@" + Environment.UserName;
            mt.Place = openingDetail.Place ?? cxt.Stack.CurrentPlace;
            mt.IsOffline = openingDetail.IsOffline;
            mt.CheckDetailId = openingDetail.CheckDetailId;

            //Заполнение в текущей мастер-транзакции точки обслуживания для дальнейшей работы с ней
            mt.ServicePoint = openingDetail.ServicePoint;

            // Any exception while reading the authorised user leaves SecSubjectId unset and sets
            // _noUser, so later masters skip this lookup.
            try
            {
                if (!_noUser)
                {
                    var u = AuthorizationManager.Instance.User;
                    if (u != null)
                    {
                        mt.SecSubjectId = u.Id;
                    }
                }
            }
            catch
            {
                _noUser = true;
            }

            cxt.Masters.Add(mt);
            cxt.CurrentMasterTransaction = mt;
        }

        /// <summary>
        ///     Подготовка деталей перемещения.
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="transactionInfo"></param>
        private static void PrepareTransactionDetails(ProvideTransactionContext cxt,
                                                      TransactionInfo transactionInfo)
        {
            var detail = TypeAccessor.CreateInstance<TransactionDetail>();

            switch (transactionInfo.TransactionType)
            {
                case TransactionType.OneSided:
                    detail.StockInfoFrom = transactionInfo.From;
                    detail.StockInfoTo = transactionInfo.To;
                    detail.SuperAccountIdFrom = transactionInfo.From == null
                                                    ? 0
                                                    : transactionInfo.From.Owner.Id;
                    detail.SuperAccountIdTo = transactionInfo.To == null
                                                  ? 0
                                                  : transactionInfo.To.Owner.Id;
                    break;
                case TransactionType.DoubleSided:
                case TransactionType.Linked:
                    detail.StockInfoFrom = transactionInfo.From;
                    detail.StockInfoTo = transactionInfo.To;
                    detail.SuperAccountIdFrom = transactionInfo.From.Owner.Id;
                    detail.SuperAccountIdTo = transactionInfo.To.Owner.Id;
                    break;
                case TransactionType.InsertOrUpdate:
                case TransactionType.TransactionUpdate:
                    throw new ArgumentException("Нельзя подготовить перемещения типа InsertOrUpdate или TransactionUpdate");
                default:
                    throw new ArgumentOutOfRangeException();
            }

            detail.Amount = transactionInfo.Amount;
            detail.MasterTransaction = cxt.CurrentMasterTransaction;

            cxt.CurrentMasterTransaction.Details.Add(detail);
            // A single offline entry marks the whole master as offline.
            cxt.CurrentMasterTransaction.IsOffline |= transactionInfo.IsOffline;

            // A master without its own time takes the time of its first detail.
            if (cxt.CurrentMasterTransaction.TransTime == default(DateTime))
            {
                cxt.CurrentMasterTransaction.TransTime = transactionInfo.Time;
            }
        }

        /// <summary>
        /// Inserts each master that has details and stores the returned identity. Masters without
        /// details are skipped and keep no Id. Every account that takes part gets
        /// LastTransactionTime set to its latest master time. For example, masters 10→20 at 09:00
        /// and 10→30 at 10:00 give account 10 the time 10:00, 20 the time 09:00 and 30 the time
        /// 10:00. The details are inserted last, after their masters have Ids.
        /// </summary>
        private static void InsertTransaction(ProvideTransactionContext cxt, DbManager db)
        {
            foreach (var item in cxt.Masters)
            {
                if (item.Details.Count != 0)
                {
                    if (item.TransTime == default(DateTime))
                        item.TransTime = cxt.TransTime;

                    int id = cxt.MasterQuery.InsertAndGetIdentity(db, item);
                    item.Id = id;
                }
            }
            var accIdsWithTransdates = cxt.Masters.Where(a => a.Details.Count > 0)
                .SelectMany(a => new[] {
                    new {sa = a.SuperAccountFrom, a.TransTime},
                    new {sa = a.SuperAccountTo, a.TransTime}
                })
                .GroupBy(a => a.sa)
                .Select(a => new { Key = a.Key, TransTime = a.Max(e => e.TransTime) });

            foreach (var item in accIdsWithTransdates)
            {
                var te = item;
                db.GetTable<SuperAccount>()
                    .Where(_ => _.Id == te.Key)
                    .Set(_ => _.LastTransactionTime, te.TransTime)
                    .Update();
            }

            cxt.DetailQuery.Insert(db, cxt.Masters.SelectMany(a => a.Details));
        }

        /// <summary>
        ///     Произведение проводки (розничной транзакции) между двумя стоками.
        /// </summary>
        /// <param name="transactionInfo"></param>
        private static void Transact(TransactionInfo transactionInfo)
        {
            if (!transactionInfo.NeedOmChange) return;

            try
            {
                switch (transactionInfo.TransactionType)
                {
                    case TransactionType.OneSided:
                        if (transactionInfo.From != null)
                        {
                            transactionInfo.From.Amount -= transactionInfo.Amount;
                        }
                        if (transactionInfo.To != null)
                        {
                            transactionInfo.To.Amount += transactionInfo.Amount;
                        }
                        break;
                    case TransactionType.DoubleSided:
                        transactionInfo.From.Amount -= transactionInfo.Amount;
                        transactionInfo.To.Amount += transactionInfo.Amount;
                        break;
                    case TransactionType.Linked:
                    case TransactionType.InsertOrUpdate:
                    case TransactionType.TransactionUpdate:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception)
            {
                if (transactionInfo.From != null)
                    transactionInfo.From.RejectMemberChanges(nameof(transactionInfo.From.Amount));
                if (transactionInfo.To != null)
                    transactionInfo.To.RejectMemberChanges(nameof(transactionInfo.To.Amount));

                throw;
            }
        }

        /// <summary>
        /// Collects the committed stocks touched by the stack and reads their current Amount from
        /// the database in one query. It overwrites each in-memory Amount and marks it unchanged.
        /// Stocks that are not committed, or are missing from the result, keep their in-memory
        /// value. The dictionary first removes duplicate Ids and is then reused for the query
        /// result.
        /// </summary>
        private static void LoadAmounts(DbManager db, TransactionStack ts)
        {
            List<AccountStock> affStockList = new List<AccountStock>(ts.Count * 2);
            Dictionary<int, decimal> idq = new Dictionary<int, decimal>();
            for (int i = 0; i < ts.Count; i++)
            {
                TransactionInfo tInf = ts[i];

                if (tInf.From != null && tInf.From.IsCommitted)
                {
                    affStockList.Add(tInf.From);
                    idq[tInf.From.Id] = 0;
                }
                if (tInf.To != null && tInf.To.IsCommitted)
                {
                    affStockList.Add(tInf.To);
                    idq[tInf.To.Id] = 0;
                }
            }

            int[] ids = idq.Keys.ToArray();

            idq = db.GetTable<AccountStock>()
                .Where(_ => ids.Contains(_.Id))
                .Select(_ => new { _.Id, _.Amount })
                .ToDictionary(a => a.Id, a => a.Amount);

            for (int i = 0; i < affStockList.Count; i++)
            {
                AccountStock s = affStockList[i];
                decimal a;
                if (idq.TryGetValue(s.Id, out a))
                {
                    s.Amount = a;
                    s.AcceptMemberChanges(nameof(s.Amount));
               }
            }
        }

        /// <summary>
        /// Picks the accessor for the stock type and inserts or updates the stock. For a normal
        /// update, the signed change is passed to TransactionUpdate: for example, with amount 3 the
        /// source stock gets -3 and the destination +3. Abonement or count-ticket stocks moved
        /// against their type stock without NeedOmChange get a SimpleUpdate instead.
        /// </summary>
        private static void CallAccessMethod(AccountStock accountStock, TransactionInfo ti, CRUD operation, DbManager db)
        {
            if (accountStock == null)
                throw new ArgumentNullException(nameof(accountStock));

            IAccountStockAccessor ac =
                MapDictionary.GetAccessorFor(accountStock.StockType, db) as IAccountStockAccessor;
            if (ac == null)
                throw new Exception($"Type of access {accountStock.StockType} is not IAccountStockAccessor");

            decimal changableAmount = accountStock.Equals(ti.From) ? -ti.Amount : ti.Amount;

            // Выполнить SimpleUpdate вместо обычного обновления суммы стока.
            // Неоходимо для пополнения/использования (подарить вход и т.п).
            bool needFullUpdate = !ti.NeedOmChange && 
                ((accountStock is Abonement && (ti.From is AbonementTypeStock || ti.To is AbonementTypeStock))
                    || (accountStock is CountTicket && (ti.From is CountTicketTypeStock || ti.To is CountTicketTypeStock)));

            switch (operation)
            {
                case CRUD.Create:
                    ac.SimpleInsert(db, accountStock);
                    break;
                case CRUD.Update:
                    if (needFullUpdate)
                    {
                        ac.SimpleUpdate(db, accountStock);
                    }
                    else
                    {
                        ac.TransactionUpdate(db, accountStock, changableAmount);
                    }

                    break;
                default:
                    throw new NotImplementedException($"Операция '{operation}' не реализована.");
            }
        }

        private static void Update(AccountStock bs, TransactionInfo ti, DbManager db)
        {
            CallAccessMethod(bs, ti, CRUD.Update, db);
        }

        private static void Insert(AccountStock bs, TransactionInfo ti, DbManager db)
        {
            CallAccessMethod(bs, ti, CRUD.Create, db);
        }

        /// <summary>
        /// Saves a stock through its type's accessor. An Id above 0 is treated as already saved and
        /// updated, while 0 or a negative Id is inserted.
        /// </summary>
        private static void InsertOrUpdate(DbManager db, Stock stock)
        {
            ISimpleDataAccess ac = MapDictionary.GetAccessorFor(stock.GetType());
            if (ac == null)
                throw new InvalidOperationException("Не задан аксессор для: " + stock.GetType().FullName);

            if (stock.Id > 0)
                ac.SimpleUpdate(db, stock);
            else
                ac.SimpleInsert(db, stock);
        }

        #endregion
    }
}
