/*
 * Handles passes at card readers: it finds the client for a card and decides whether that client
 * may begin a pass at a facility or paid zone, then charges for it when the pass ends.
 * SetServicePoint must run first. It loads the checkpoint, keeps only the stocks that belong to
 * it, caches its facilities and paid zones by category id, and then runs warm-up passes. For each
 * card event, GetPassContext builds the client context. The public TryAccess is then called with
 * CurrAction equal to Begin, and again with Begin|SuccessBegin|End. It sends the work to the
 * facility or paid-zone checks, and each check runs a decide or sell helper through RunMethod,
 * which turns exceptions into a refusal with a display message. The checkpoint, the facility
 * cache, the order of payment means, the shared seller and the logger are state that all passes on
 * one instance share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using Belvinix.Common;
using Belvinix.Common.Misc.ControlCommunication;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite.Stirrup;
using Belvinix.Core.Composite.Stirrup.AllInOne;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using Belvinix.Common.Misc;
using ALVITIA.Common;
using ALVITIA.Common.Log;
using DordaRex;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using DordaRex.ControlCommunication;
using DordaRex.Hardware;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// One instance serves one checkpoint at a time. GetFacility throws until a service point has
    /// been set, and most pass methods use _servicepoint directly.
    /// </summary>
    public sealed class PassController
    {
        #region Поля

        /// <summary>
        /// These log fragments are static and not readonly, so they are shared by every controller
        /// instance in the process.
        /// </summary>
        internal static String LOG_SUCCESS = "Success";
        internal static String LOG_FAIL = "Fail";
        internal static String LOG_START = "Start";
        internal static String LOG_FINISH = "Finish";
        internal static String LOG_BEGIN_PASS = "Pass begin";
        internal static String LOG_END_PASS = "Pass end";
        internal static String LOG_CARD_SEARCH = "Card seek";

        /// <summary>
        /// Holds the order in which payment means are tried in TryAccessFacility, as PayMeans
        /// values cast to UInt32. The list object never changes; SetServiceProcedure replaces its
        /// contents in place.
        /// </summary>
        private readonly List<UInt32> _serviceProcedure = new List<uint>();
        /// <summary>
        /// This is not readonly because Heat swaps in a throwaway logger for the warm-up passes and
        /// puts this one back in its finally block.
        /// </summary>
        private SimpleLogger _logger;
        /// <summary>
        /// Maps StockCategory.Id to the checkpoint's Facility or PaidZoneVisit stock. A reader's
        /// FacilityId is looked up here. It stays null until SetServicePoint has run.
        /// </summary>
        private Dictionary<Int32, AccountStock> _facilities;
        /// <summary>
        /// This seller is configured once in Ctor and shared by every pass. It sells abonements
        /// automatically in TryResellAbonement and gives out cards in GetPassContext.
        /// </summary>
        private SellActionsControllerBase _seller;
        /// <summary>
        /// The checkpoint whose account takes part in every decide, sell and close call. It is set
        /// only through SetServicePoint.
        /// </summary>
        private Checkpoint _servicepoint;
        /// <summary>
        /// When false, Heat returns at once, so no warm-up passes run when a service point is set.
        /// </summary>
        private readonly Boolean _heat;
        private readonly BookingTransferController _bookingController = new BookingTransferController();
        /// <summary>
        /// Used only by InsertEvent to write hardware events.
        /// </summary>
        private readonly BLToolkit.DataAccess.SqlQuery<HardwareEvent> _hweAccessor = new BLToolkit.DataAccess.SqlQuery<HardwareEvent>();
        /// <summary>
        /// Set by GetComputer once the licensing server requirement has succeeded, so that the
        /// finalizer knows to disconnect.
        /// </summary>
        private Boolean _needDisconnectFromServer;

        #endregion

        #region Исключения

        /// <summary>
        /// Base for refusals that carry both a text for the reader display and a separate text for
        /// the log.
        /// </summary>
        public abstract class CommonAccessException : PassException
        {
            protected CommonAccessException(String inMessageToDisplay, String inMessage)
                : base(inMessageToDisplay, inMessage) { }

            protected CommonAccessException(String inMessageToDisplay, String inMessage, Exception inInnerException)
                : base(inMessageToDisplay, inMessage, inInnerException) { }
        }

        /// <summary>
        /// The display text always comes from MessageHelper.NoCard(). GetPassContext throws this
        /// after a lookup that found no client and gave out no card.
        /// </summary>
        public class NoClientException : CommonAccessException
        {
            public NoClientException(String inMessage)
                : base(MessageHelper.NoCard(), inMessage) { }

            public NoClientException(String inMessage, Exception inInnerException)
                : base(MessageHelper.NoCard(), inMessage, inInnerException) { }
        }

        /// <summary>
        /// The display text is always the same fixed resource. The class wraps unexpected errors so
        /// that callers only ever have to catch PassException.
        /// </summary>
        public class UnknownAccessException : PassException
        {
            public UnknownAccessException(String inMessage)
                : base(Resources.PassController_MSG_NO_ACCESS_STRANGE, inMessage) { }

            public UnknownAccessException(String inMessage, Exception inInnerException)
                : base(Resources.PassController_MSG_NO_ACCESS_STRANGE, inMessage, inInnerException) { }
        }

        /// <summary>
        /// The caller supplies the display text. TryAccess throws this when the block check refuses
        /// a pass.
        /// </summary>
        public class InvalidUseException : CommonAccessException
        {
            public InvalidUseException(string inMessageToDisplay, string inMessage)
            : base(inMessageToDisplay, inMessage) { }

            public InvalidUseException(string inMessageToDisplay, string inMessage, Exception inInnerException)
            : base(inMessageToDisplay, inMessage, inInnerException) { }
        }
        
        #endregion

        /// <summary>
        /// The method is static and touches no instance state, so it can be called before any
        /// controller is constructed.
        /// </summary>
        public static void SetConnectionString(String connectionString)
        {
            DbManager.AddConnectionString(connectionString);
        }

        /// <summary>
        /// Read only by GetPassTime. Ctor sets it to true, so offline events whose time is later
        /// than the server clock are clamped unless a caller turns this off.
        /// </summary>
        public bool UseServerTimeForFuturePasses { get; set; }

        /// <summary>
        /// Uses a new logger and leaves warm-up enabled.
        /// </summary>
        public PassController()
            : this(new SimpleLogger())
        {
        }

        /// <summary>
        /// Only stores the logger and the warm-up flag. No service point is chosen here, so
        /// SetServicePoint must still be called before any pass.
        /// </summary>
        public PassController(SimpleLogger inLogger, bool heat = true)
        {
            _logger = inLogger;
            _heat = heat;

            Ctor();
        }

        /// <summary>
        /// Releases the licensing server connection only if GetComputer actually acquired it.
        /// Because this is a finalizer, it runs whenever the garbage collector gets to it, on its
        /// own thread.
        /// </summary>
        ~PassController()
        {
            if (_needDisconnectFromServer)
            {
                SoftwareLicensing.Instance.SafeDisconnect();
            }
        }

        /// <summary>
        /// Loads the payment order from the global configuration and sets up the shared seller:
        /// money is not sold automatically, the NoGive policy applies when money runs short,
        /// bonuses are used and paid automatically, and discounts are on.
        /// UseServerTimeForFuturePasses defaults to true.
        /// </summary>
        void Ctor()
        {
            InitServiceProcedure();
            _seller = new SellActionsControllerBase();
            _seller.AutoSellMoney = false;
            _seller.MoneyNotEnough = MoneyNotEnoughPolitics.NoGive;
            _seller.UseBonus = true;
            _seller.BonusAutoPay = true;
            _seller.UseDiscount = true;

            UseServerTimeForFuturePasses = true;
        }

        /// <summary>
        /// Runs the access path once with logging silenced. It loads the calendar and categories,
        /// looks up a real card through GetPassContext, and sends dummy passes through TryAccess.
        /// Every exception is swallowed, and only the elapsed time is logged to the real logger.
        /// </summary>
        private void Heat()
        {
            if (!_heat)
            {
                return;
            }

            // The calendar and category list are only touched here so they are loaded before the
            // first real pass. They are used later only for the log line.
            var calendar = SkiObjectsHelper.Calendar;
            var categories = CategoryAccessor.CreateInstance().SelectAll();

            if (calendar != null)
            {
                _logger.ToLog(this, "Heat", "Calendar = {0}, Categories.Count = {1}", calendar.Name, categories.Count);
            }

            DateTimeExtensions.SetDbTimeService();

            // The real logger is set aside. Everything logged between here and the finally block
            // goes to a temporary logger that is then disposed.
            SimpleLogger loggerbackup = _logger;
            _logger = new SimpleLogger();

            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Reader r = Reader.CreateInstance();
                // Picks the code of any Card or BankCard owned by a physical account. If there is
                // none, the code is null, the lookup below fails, and the empty catch absorbs the
                // failure.
                String card = new DataContext().GetTable<Card>()
                                        .Where(_ => (_.StockType == StockName.Card || _.StockType == StockName.BankCard) &&
                                                    _.Owner.Type == SuperAccountType.Physical)
                                        .Select(_ => _.Code)
                                        .FirstOrDefault();

                // The context GetPassContext returns is discarded. This call only runs the card
                // conversion and client lookup once.
                UnifiedPass p = new UnifiedPass(r, card, DateTime.Now);
                GetPassContext(p);
                // Facility id 0 sends the dummy pass down TryAccess's no-facility branch, unless
                // the fresh reader is marked for time stops.
                MakeHeatPass(0);
                // Uses the type id of the first Facility and of the first PaidZoneVisit of the
                // checkpoint, so one dummy pass goes through the facility code and one through the
                // paid-zone code.
                Facility serv = this._servicepoint.FindFirst<Facility>();
                if (serv != null)
                {
                    MakeHeatPass(serv.FacilityType.Id);
                }
                PaidZoneVisit paidzone = this._servicepoint.FindFirst<PaidZoneVisit>();
                if (paidzone != null)
                {
                    MakeHeatPass(paidzone.StockCategory.Id);
                }
            }
            catch
            {
            }
            finally
            {
                // The finally block always restores the real logger, even when a warm-up step
                // threw, and disposes the temporary one first.
                sw.Stop();
                _logger.Dispose();
                _logger = loggerbackup;
                _logger.ToLog(this, "Heat", "Время прогона: {0:n0}мс", sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Each dummy pass gets a synthetic client and skips GetPassContext. With CurrAction
        /// already set to Begin, TryAccess runs only the begin branch. Any exception, including a
        /// refusal, is ignored.
        /// </summary>
        private void MakeHeatPass(int facilityId)
        {
            SuperAccount client = BuildClient();
            try
            {
                Reader re = Reader.CreateInstance();
                re.FacilityId = facilityId;
                // An empty card code is enough here because the context is assigned directly below
                // and no card lookup happens for this pass.
                UnifiedPass p = new UnifiedPass(re, "", DateTime.Now);
                p.PassContext = new SkiPassContext { Client = client };
                p.CurrAction = UPassAction.Begin;

                TryAccess(p);
            }
            catch { }
        }

        public void InsertEvent(HardwareEvent inEvent)
        {
            _hweAccessor.Insert(inEvent);
        }

        /// <summary>
        /// Builds an in-memory physical client. For every AccountStock of the checkpoint it creates
        /// a stock of the same runtime type and category, owned by that client. Categories that are
        /// abonement or count-ticket types also get an Abonement or CountTicket instance.
        /// </summary>
        private SuperAccount BuildClient()
        {
            SuperAccount client = SuperAccount.CreateInstance();
            client.Type = SuperAccountType.Physical;

            foreach (AccountStock stock in _servicepoint.AccountStocks.OfType<AccountStock>())
            {
                var t = (AccountStock)Stock.CreateInstance(stock.GetType());
                t.StockCategory = stock.StockCategory;
                t.Owner = client;

                if (stock.StockCategory is AbonementType)
                {
                    var a = Stock.CreateInstance<Abonement>();
                    a.StockCategory = (AbonementType)stock.StockCategory;
                    a.Owner = client;
                }
                if (stock.StockCategory is CountTicketType)
                {
                    var t1 = Stock.CreateInstance<CountTicket>();
                    t1.StockCategory = (CountTicketType)stock.StockCategory;
                    t1.Owner = client;
                }
            }

            // Money is only touched when the client ended up with a money stock; a client without
            // one keeps null.
            if (client.Money != null)
            {
                client.Money.Amount = int.MinValue;
            }

            return client;
        }

        /// <summary>
        /// Handles one step of a pass. It marks the step as Begin or End, runs the block check for
        /// online begins, and dispatches to a facility or paid zone. The finally block always
        /// records the step as done, fills in a deny indicator when none was set, and may reset the
        /// register delay. Only PassException types leave this method.
        /// </summary>
        private void TryAccess(UnifiedPass inPass, Boolean inIsBeginPass, DateTime inPassTime)
        {
            var offlinePass = inPass as OfflinePass;
            var skiPassContext = inPass.PassContext as SkiPassContext;

            // PassContext must be a SkiPassContext with a usable client reference. It is
            // dereferenced here, before the try, so a wrong context type raises
            // NullReferenceException that is not wrapped.
            _logger.ToLog(inPass.GetLogName(), "TryAccess", "{0}({1}) [{2}]", (offlinePass != null) ? "Offline" : "Online", inPassTime.ToString("HH:mm:ss dd.MM.yyyy"), (skiPassContext.Client != null) ? skiPassContext.Client.GetHashCode().ToString() : String.Empty);
            // OR keeps any flags already set. On the end call from the public TryAccess,
            // CurrAction is already Begin|SuccessBegin|End, so adding End changes nothing.
            inPass.CurrAction = (inPass.CurrAction | (inIsBeginPass ? UPassAction.Begin : UPassAction.End));

            var attemptToAccess = false;
            Boolean resetDenyTimer = false;
            var needCheckBlocks = false;
            string errorMessage;

            try
            {
                var ReaderContext = (Reader)inPass.Reader;
                // Проверяем блокировки, если стоит флаг проверки блокировок, если это не оффлайн проход и если блокировки сработали, кидаем исключение
                Indicate denyIndicate;
                // Blocks are checked only on the begin step of an online pass. Offline passes and
                // end steps skip this, because the decision for those was already made elsewhere.
                if (inIsBeginPass && offlinePass == null && !BlocksHelper.CheckCanPass(inPass, inPassTime, out errorMessage, out denyIndicate))
                {
                    // Setting the indicator before the throw matters: the finally block replaces
                    // the indicator only while it is still NoIndicate.
                    inPass.Indicate = denyIndicate;
                    throw new InvalidUseException(errorMessage, $"{errorMessage}. Reader {inPass.Reader.Name}; Use {ReaderContext.Use}; Card {inPass.CardData.CardCode};");
                }
                // True only once the block check has passed or been skipped. A refusal by the
                // block check itself therefore never resets the register delay in the finally
                // block.
                resetDenyTimer = true;

                // The cache holds only Facility or PaidZoneVisit stocks, so exactly one of the two
                // casts below succeeds.
                var facility = GetFacility(ReaderContext.FacilityId);
                var paidZone = facility as PaidZoneVisit;
                var currFacility = facility as Facility;
                if (currFacility != null)
                {
                    try
                    {
                        // PayOnRead means the begin step both checks and charges, and the end step
                        // is then ignored. A failure while reading the facility type becomes
                        // UnknownAccessException.
                        attemptToAccess = currFacility.FacilityType.PayOnRead;
                    }
                    catch (Exception ex)
                    {
                        throw new UnknownAccessException("Ошибка при получении типа услуги", ex);
                    }
                    if (inIsBeginPass)
                    {
                        // The access check writes the display message. On a pay-on-read success,
                        // payment follows at once; its message goes into stopMessage and is
                        // dropped, so the display keeps the access message.
                        inPass.Accessed = TryAccessFacility(inPass, currFacility, true, inPassTime, out inPass.Message);
                        if (inPass.Accessed && attemptToAccess)
                        {
                            string stopMessage;
                            inPass.Accessed = TryAccessFacility(inPass, currFacility, false, inPassTime, out stopMessage);
                            if (inPass.Accessed)
                            {
                                // The account is closed only after a successful pay-on-read
                                // charge. TryCloseAccount itself returns at once unless the reader
                                // is set to close accounts.
                                TryCloseAccount(inPass, inPassTime);
                            }
                        }
                    }
                    else if (!attemptToAccess)
                    {
                        // A normal end step charges the client. TryCloseAccount runs whether or
                        // not the charge succeeded.
                        inPass.Accessed = TryAccessFacility(inPass, currFacility, false, inPassTime, out inPass.Message);
                        TryCloseAccount(inPass, inPassTime);
                    }
                    else
                    {
                        // The charge already happened at read time, so the end step is reported as
                        // a success without charging again.
                        inPass.Accessed = true;
                        _logger.ToLog(inPass.GetLogName(), "TryAccess", "Конец прохода проигнорирован, т.к. произведена оплата при считывании");
                    }
                }
                else
                {
                    if (paidZone != null)
                    {
                        SuperAccount client = skiPassContext.Client;
                        if (client == null)
                        {
                            throw new PassException(MessageHelper.NoCard(), "Нет информации о клиенте в контексте прохода");
                        }
                        // The client category's indicator is the default. RunMethod overwrites it
                        // when a decide or sell result carries its own indication.
                        inPass.Indicate = client.ClientCategory.Indicator;
                        if (inIsBeginPass)
                            inPass.Accessed = TryAccessPaidZone(inPass, paidZone, true, inPassTime, out inPass.Message);
                        else
                        {
                            inPass.Accessed = TryAccessPaidZone(inPass, paidZone, false, inPassTime, out inPass.Message);
                            TryCloseAccount(inPass, inPassTime);
                        }
                    }
                    else
                    {
                        throw new UnknownAccessException(String.Format(Resources.AccountStockIsNotSupportedFormat, facility.GetType().Name));
                    }
                }
            }
            catch (PassException p)
            {
                // PassException types are logged and rethrown as they are. Any other exception is
                // wrapped below so callers only see PassException.
                _logger.ToLog(inPass.GetLogName(), "TryAccess", p);
                throw;
            }
            catch (Exception ex)
            {
                _logger.ToLog(inPass.GetLogName(), "TryAccess", ex);
                throw new UnknownAccessException(ex.Message, ex);
            }
            finally
            {
                // Despite the name, this flag only marks the step as processed; it is added even
                // after a refusal or an exception. The public TryAccess relies on it: a begin step
                // leaves Begin|SuccessBegin, and the end event then adds End.
                inPass.CurrAction = (inPass.CurrAction | (inIsBeginPass ? UPassAction.SuccessBegin : UPassAction.SuccessEnd));

                // Online refusals that did not set their own indicator get the common deny
                // indicator. Offline passes keep whatever indicator they had.
                if (!inPass.Accessed && Equals(inPass.Indicate, Indicate.NoIndicate) && (offlinePass == null))
                {
                    inPass.Indicate = BlocksHelper.DenyIndicate;
                }

                // The delay is reset after a refusal that came after the block check, after any
                // successful end step, and after a successful pay-on-read begin. Example: an
                // online begin that succeeds at an ordinary facility gives (false) || (true &&
                // (false || false)), which is false, so there is no reset. For paid zones
                // attemptToAccess stays false, so a successful paid-zone begin never resets
                // either.
                needCheckBlocks = (!inPass.Accessed && resetDenyTimer) || (inPass.Accessed && (!inIsBeginPass || attemptToAccess));
                if (offlinePass == null && needCheckBlocks)
                {
                    BlocksHelper.ResetRegisterDelay(inPass);
                }
                
                _logger.ToLog(inPass.GetLogName(), "TryAccess", Resources.PassController_Log_IndicateFormat, inPass.Indicate);
            }
        }

        /// <summary>
        /// Builds an informational three-line message: the deposit from the client's money, then
        /// two in-zone lines computed for the pass time. It needs a SkiPassContext with a non-null
        /// client.
        /// </summary>
        private void BuildDisplayMessage(UnifiedPass inPass, DateTime passTime)
        {
            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;
            String line1 = MessageHelper.InfoDepositSubMessage(skiPassContext.Client.Money);
            String line2 = MessageHelper.InfoInZoneSubMessage1(skiPassContext.Client, passTime);
            String line3 = MessageHelper.InfoInZoneSubMessage2(skiPassContext.Client, passTime);
            inPass.Message = MessageHelper.Info(line1, line2, line3);

            _logger.ToLog(inPass.GetLogName(), "TryAccess\\BuildDisplayMessage", "Message: {0}", inPass.Message);
        }

        /// <summary>
        /// Closes the client's account after a pass, but only for readers with CloseClientAccount
        /// set. Every exception is logged and swallowed, so a failed close never changes whether
        /// the pass was granted.
        /// </summary>
        private void TryCloseAccount(UnifiedPass inPass, DateTime passTime)
        {
            Reader placeReader = (Reader)inPass.Reader;

            if (!placeReader.CloseClientAccount)
            {
                return;
            }

            try
            {
                _logger.ToLog(inPass.GetLogName(), "TryCloseAccount", "Закрытие счета");

                // Offline passes first ask BlocksHelper whether closing must be refused, and
                // return without closing if so. Online passes skip that question.
                Boolean isOffline = inPass is OfflinePass;
                if (isOffline)
                {
                    Indicate indicate;
                    String resultMessage;
                    var cancel = BlocksHelper.DenyOnCloseAccountImpossible(inPass, passTime, out resultMessage, out indicate);
                    if (cancel)
                    {
                        _logger.ToLog(inPass.GetLogName(), "TryCloseAccount", "Оффлайновый проход, нельзя закрыть счет: {0}", resultMessage);
                        return;
                    }
                }

                var skiPassContext = (SkiPassContext)inPass.PassContext;

                // The stack collects the closing operations, tied to the reader's place. Nothing
                // from Close is handed to ProvideTransaction until the skip check below has
                // passed.
                TransactionStack ts = new TransactionStack();
                ts.CurrentPlace = placeReader.Place;

                String resultMessage2;
                // This check applies to both online and offline passes, and runs after the
                // offline-only check above.
                if (BlocksHelper.SkipCloseAccount(inPass, passTime, out resultMessage2))
                {
                    _logger.ToLog(inPass.GetLogName(), "TryCloseAccount", "Нельзя закрыть счет: {0}", resultMessage2);
                    return;
                }

                // Closes against the client's money and the checkpoint's money. The isOffline flag
                // is passed through to Close.
                CloseClientAccount.Close(
                    ts,
                    skiPassContext.Client,
                    this._servicepoint,
                    skiPassContext.Client.Money,
                    this._servicepoint.Money,
                    decimal.Zero,
                    passTime,
                    isOffline,
                    null
                );

                // Processes the stack filled by Close. An exception here lands in the catch below
                // and is only logged.
                TransactionController.ProvideTransaction(ts, false);
                _logger.ToLog(inPass.GetLogName(), "TryCloseAccount", "\t\tсчет закрыт");
            }
            catch (Exception e)
            {
                _logger.ToLog(inPass.GetLogName(), "TryCloseAccount", e);
            }
        }

        /// <summary>
        /// Picks one of four checks from the reader direction and the step. Entry readers check and
        /// then sell on entry; exit readers check and then sell on exit. Any other entry value
        /// falls through and returns false with the default no-access message.
        /// </summary>
        private bool TryAccessPaidZone(UnifiedPass inPass, PaidZoneVisit inAccountStock, Boolean inIsBeginPass, DateTime inPassTime, out String outResultMessage)
        {
            Boolean result = false;
            // The default message stays in place only when the switch matches no case; each check
            // overwrites it.
            outResultMessage = Resources.PassController_MSG_NO_ACCESS;

            SkiPassContext skiPassContext = inPass.PassContext as SkiPassContext;
            if (skiPassContext == null)
            {
                throw new NullReferenceException("skiPassContext");
            }
            _logger.ToLog(inPass.GetLogName(), "\tTryAccessPaidZone", String.Format("{0} {1}", inIsBeginPass ? LOG_BEGIN_PASS : LOG_END_PASS, skiPassContext.Client.Name));
            // The cast to AccountStock reads the stock's own category. If that category is not a
            // PaidZone, the as-cast gives null and null is passed to the checks.
            var paidZone = ((AccountStock)inAccountStock).StockCategory as PaidZone;
            switch (inPass.Reader.Entry)
            {
                case EntryType.Entry:
                    {
                        if (inIsBeginPass)
                        {
                            result = CheckForZoneAccessEnter(inPass, paidZone, inPassTime, out outResultMessage);
                        }
                        else
                        {
                            result = CheckForZoneSellEnter(inPass, paidZone, inPassTime, out outResultMessage);
                        }
                    }
                    break;
                case EntryType.Exit:
                    {
                        if (inIsBeginPass)
                        {
                            result = CheckForZoneAccessExit(inPass, paidZone, inPassTime, out outResultMessage);
                        }
                        else
                        {
                            result = CheckForZoneSellExit(inPass, paidZone, inPassTime, out outResultMessage);
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Decides or charges for a facility in a fixed order. On an end step it first charges the
        /// stock chosen at begin. Next come active bookings that match this facility at the pass
        /// time, and then the payment means in _serviceProcedure order. Each attempt overwrites
        /// outResultMessage, so a refusal reports the last attempt's text.
        /// </summary>
        private bool TryAccessFacility(UnifiedPass inPass, Facility inFacility, Boolean inIsBeginPass, DateTime inPassTime, out String outResultMessage)
        {
            outResultMessage = Resources.PassController_MSG_NO_ACCESS;

            if (inPass == null)
            {
                throw new UnknownAccessException("Входной параметр равен null", new ArgumentNullException("InPass"));
            }

            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;
            if (skiPassContext.Client == null)
            {
                throw new UnknownAccessException("Свойство Client равно null", new NullReferenceException("(inPass.PassContext as SkiPassContext).Client == null"));
            }

            _logger.ToLog(inPass.GetLogName(), "\tTryAccessFacility", String.Format("{0} {1}", inIsBeginPass ? LOG_BEGIN_PASS : LOG_END_PASS, skiPassContext.Client.Name));

            // On an end step, AccessType holds the stock that allowed the begin. If charging it
            // fails, the code falls through and tries every other means rather than refusing
            // straight away.
            if (!inIsBeginPass)
            {
                if (skiPassContext.AccessType is Abonement)
                {
                    if (CheckForPayAbonement(inPass, skiPassContext.AccessType as Abonement, inFacility, inPassTime, out outResultMessage))
                    {
                        return true;
                    }
                }
                else if (skiPassContext.AccessType is CountTicket)
                {
                    if (CheckForPayCountTicket(inPass, skiPassContext.AccessType as CountTicket, inFacility, inPassTime, out outResultMessage))
                    {
                        return true;
                    }
                }
                else if (skiPassContext.AccessType is Money)
                {
                    if (CheckForPayMoney(inPass, skiPassContext.AccessType as Money, inFacility, inPassTime, out outResultMessage))
                    {
                        return true;
                    }
                }
                else if (skiPassContext.AccessType is BookingAccountStock)
                {
                    if (CheckForPayBooking(inPass, skiPassContext.AccessType as BookingAccountStock, inFacility, inPassTime, out outResultMessage))
                    {
                        return true;
                    }
                }
            }
            var client = skiPassContext.Client;
            var placeBookings = client.FindAll<BookingAccountStock>();
            // A booking qualifies when it is active, its activity's good id equals the facility
            // type id, the pass time is at or after LuftedFrom, and the pass time is before To. A
            // missing To counts as DateTime.MaxValue, so a schedule with no end is always still
            // open.
            var orderedPlaceBookings = placeBookings.Where(a => a.ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.Active)
                                                    .Where(a => a.ActivityBookingInfo.ActivitySchedule.Activity.Good.Id == inFacility.FacilityType.Id)
                                                    .Where(a => a.ActivityBookingInfo.ActivitySchedule.LuftedFrom <= inPassTime)
                                                    .Where(a => (a.ActivityBookingInfo.ActivitySchedule.To ?? DateTime.MaxValue) > inPassTime);
            foreach (var bookingAccountStock in orderedPlaceBookings)
            {
                var checkForBooking = ProcessCheckForBooking(inPass, inFacility, inIsBeginPass, inPassTime, bookingAccountStock, out outResultMessage);
                if (checkForBooking)
                {
                    return true;
                }
            }

            // A NoPayment entry ends the search with false, so means listed after it are never
            // tried; for example, with Abonement, NoPayment, Money, money is never used. An
            // unknown value throws. An empty list skips straight to false.
            for (Int32 i = 0; i < _serviceProcedure.Count; i++)
            {
                if (_serviceProcedure[i] == (UInt32)PayMeans.Abonement)
                {
                    // Only active abonements are tried, in the order they appear in the client's
                    // account stocks. The first one that passes wins and becomes AccessType on a
                    // begin step.
                    List<AccountStock> clientList = GetClientAbonementList(skiPassContext.Client);
                    for (Int32 j = 0; j < clientList.Count; j++)
                    {
                        AccountStock currAbonement = clientList[j];

                        var checkForAbonement = ProcessCheckForAbonement(inPass, inFacility, inIsBeginPass, inPassTime, out outResultMessage, currAbonement);
                        if (checkForAbonement)
                            return true;
                    }


                    // An automatic resale is tried only after every existing abonement has failed,
                    // and only when the facility type allows auto-sell. The newly sold abonement
                    // then goes through the same begin or end check.
                    if (inFacility.FacilityType.AllowAutoSell)
                    {
                        var currAbonement = TryResellAbonement(inPass, inPassTime);
                        if (currAbonement != null)
                        {
                            var checkForAbonement = ProcessCheckForAbonement(inPass, inFacility, inIsBeginPass, inPassTime, out outResultMessage, currAbonement);
                            if (checkForAbonement)
                                return true;
                        }
                    }
                }
                else if (_serviceProcedure[i] == (UInt32)PayMeans.CountTicket)
                {
                    List<AccountStock> clientList = GetClientCountTicketList(skiPassContext.Client);
                    for (Int32 j = 0; j < clientList.Count; j++)
                    {
                        AccountStock currCTick = clientList[j];
                        // On a begin step the ticket is only checked, and it is remembered as
                        // AccessType. On an end step it is charged through the sell path.
                        if (inIsBeginPass)
                        {
                            if (CheckForAccessCountTicket(inPass, currCTick, inFacility, inPassTime, out outResultMessage))
                            {
                                skiPassContext.AccessType = currCTick;
                                return true;
                            }
                        }
                        else
                        {
                            if (CheckForPayCountTicket(inPass, currCTick, inFacility, inPassTime, out outResultMessage))
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (_serviceProcedure[i] == (UInt32)PayMeans.Money)
                {
                    List<AccountStock> clientList = GetClientMoneyList(skiPassContext.Client);
                    for (Int32 j = 0; j < clientList.Count; j++)
                    {
                        // This cast cannot fail, because GetClientMoneyList returns only Money
                        // items.
                        Money currMoney = (Money)clientList[j];
                        if (inIsBeginPass)
                        {
                            if (CheckForAccessMoney(inPass, currMoney, inFacility, inPassTime, out outResultMessage))
                            {
                                skiPassContext.AccessType = currMoney;
                                return true;
                            }
                        }
                        else
                        {
                            if (CheckForPayMoney(inPass, currMoney, inFacility, inPassTime, out outResultMessage))
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (_serviceProcedure[i] == (UInt32)PayMeans.NoPayment)
                {
                    // Returning here ends the loop early, so the outer return false is not the
                    // only way out.
                    return false;
                }
                else
                {
                    // Throwing, rather than skipping the unknown value, makes any bad
                    // configuration value visible on the first facility pass that reaches it.
                    throw new UnknownAccessException(Resources.ServiceOrderContainsIllegalTypes);
                }
            }

            // Reached when every listed means has been tried without success.
            return false;
        }

        /// <summary>
        /// On a begin step, a successful booking check stores the booking as AccessType so that the
        /// end step charges the same booking. On an end step the booking is charged directly.
        /// </summary>
        private bool ProcessCheckForBooking(UnifiedPass inPass, Facility inFacility, bool inIsBeginPass, DateTime inPassTime, BookingAccountStock bookingAccountStock, out string outResultMessage)
        {
            if (inIsBeginPass)
            {
                if (CheckAccessForBooking(inPass, inPassTime, inFacility.FacilityType.Id, bookingAccountStock, out outResultMessage))
                {
                    ((SkiPassContext)inPass.PassContext).AccessType = bookingAccountStock;
                    return true;
                }
            }
            else
            {
                var checkForPayBooking = CheckForPayBooking(inPass, bookingAccountStock, inFacility, inPassTime, out outResultMessage);
                return checkForPayBooking;
            }
            return false;
        }

        /// <summary>
        /// Runs only the decision. The new stack is local and dropped afterwards, so nothing from
        /// it is committed here. The status passed is Booked.
        /// </summary>
        private bool CheckAccessForBooking(UnifiedPass inPass, DateTime inPassTime, Int32 facilityTypeId, BookingAccountStock bookingAccountStock, out String outResultMessage)
        {
            TransactionStack ts = new TransactionStack();
            Reader skiReader = GetSkiReader(inPass);
            Boolean result = RunMethod(inPass, () => _bookingController.DecideSellFacilityForBooking(ts, _servicepoint, inPassTime, inPass is OfflinePass, skiReader.Place, skiReader.ActivityId, skiReader.ActivityPlaceId, facilityTypeId, bookingAccountStock, ActivityBookingInfoStatus.Booked), out outResultMessage);
            _logger.ToLog(inPass.GetLogName(), "\t\tCheckAccessForBooking", $"({bookingAccountStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }
        /// <summary>
        /// The sell helper fills ts by ref. The stack is stored in the context even when the sale
        /// failed, and may then still be null. BlocksHelper.AfterPass runs only for successful
        /// online passes.
        /// </summary>
        private bool CheckForPayBooking(UnifiedPass inPass, BookingAccountStock bookingAccountStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            var skiPassContext = (SkiPassContext)inPass.PassContext;
            var skiReader = (Reader)inPass.Reader;
            Int32 facilityTypeId = ((Stock)inFacility.FacilityType).Id;
            Boolean result = RunMethod(
                inPass,
                () => _bookingController.SellFacilityForBooking(
                    ref ts,
                    this._servicepoint,
                    skiPassContext.Client,
                    inPassTime,
                    inPass is OfflinePass,
                    skiReader.Place,
                    skiReader.ActivityId,
                    skiReader.ActivityPlaceId,
                    facilityTypeId,
                    bookingAccountStock,
                    ActivityBookingInfoStatus.Booked
                ),
                out outResultMessage
            );

            skiPassContext.Stack = ts;
            if (result && !(inPass is OfflinePass))
            {
                BlocksHelper.AfterPass(inPass, bookingAccountStock, inPassTime);
            }
            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForPayBooking", $"({bookingAccountStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }
        /// <summary>
        /// Tries to sell again an abonement type the client bought within the last day. The query
        /// keeps the client's auto-sell abonements whose Start is later than now minus one day,
        /// newest first. Each type is tried once, and the first successful sale is returned;
        /// otherwise the result is null.
        /// </summary>
        private AccountStock TryResellAbonement(UnifiedPass inPass, DateTime now)
        {
            using (var dm = new DbManager())
            {
                var sortedAbonements =
                    dm.GetTable<Abonement>()
                        .Where(_ => _.Owner.Id == ((SkiPassContext)inPass.PassContext).Client.Id &&
                                    _.StockType == StockName.Abonement &&
                                    _.AbonementType.AllowAutoSell &&
                                    _.Start > now.AddDays(-1)
                            )
                        .OrderByDescending(_ => _.Start)
                        .ToList();
                var at = AbonementTypeAccessor.CreateInstance();
                // Used as a set of type ids already tried. Example: abonements of types A (10:00),
                // B (09:00) and A (08:00) lead to tries of A and then B; the second A is skipped.
                var seen = new Dictionary<Int32, Int32>();
                for (Int32 i = 0; i < sortedAbonements.Count; i++)
                {
                    var a = sortedAbonements[i];
                    if (!seen.ContainsKey(a.AbonementType.Id))
                    {
                        // The type is reloaded through the same DbManager, so the sale works with
                        // the stored type rather than the one attached to the query result.
                        var result = TryResellAbonement(inPass, at.SelectByKey(dm, a.AbonementType.Id), now);
                        if (result != null)
                            return result;
                        // A type is marked as tried only after its attempt failed; a success has
                        // already returned above.
                        seen[a.AbonementType.Id] = a.AbonementType.Id;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a throwaway abonement of the type, activated at now, to see whether a purchase
        /// made now would already be valid now. Only then does it sell a real one through the
        /// shared seller, for the type's default minutes. Any exception, including a failed offline
        /// check, is logged and gives null.
        /// </summary>
        private AccountStock TryResellAbonement(UnifiedPass inPass, AbonementType abonementType, DateTime now)
        {
            AccountStock abonement = null;
            try
            {
                var offline = inPass is OfflinePass;
                _logger.ToLog(inPass.GetLogName(), "TryResellAbonement", Resources.PassController_Log_TryResellAbonement, abonementType.Name, now, offline);

                // Runs before any sale, so that an offline pass outside its allowed window throws
                // into the catch below and sells nothing.
                PassLimitTerminator.AssertOfflineActualisation(offline, now);

                // Types whose time pattern needs a schedule are never resold, because this path
                // has no schedule to give them.
                if (abonementType.TimePattern.NeedsSchedule)
                {
                    _logger.ToLog(inPass.GetLogName(), "TryResellAbonement", Resources.PassController_Log_TryResellAbonement_NeedsSchedule_Format, abonementType.TimePattern.Name);
                    return null;
                }


                // This abonement is never sold or stored. It only serves the validity check below,
                // after being activated with both flag values at now.
                Abonement abonementForResell = Stock.CreateInstance<Abonement>();
                abonementForResell.AbonementType = abonementType;
                abonementForResell.TryActivate(true, now);
                abonementForResell.TryActivate(false, now);

                if (!abonementForResell.IsValidForDate(now))
                {
                    _logger.ToLog(inPass.GetLogName(), "TryResellAbonement", Resources.PassController_Log_CantResellWouldBeInactive);
                    return null;
                }

                var placeReader = (Reader)inPass.Reader;
                // The seller is shared, so its place is set on every call to this reader's place
                // before selling.
                _seller.Place = placeReader.Place;
                abonement = _seller.SellAbonement(abonementType, null, abonementType.DefaultAmountInMinutes, this._servicepoint, ((SkiPassContext)inPass.PassContext).Client, now, offline, null, null);
            }
            catch (Exception exc)
            {
                _logger.ToLog(inPass.GetLogName(), "TryResellAbonement", exc);
                abonement = null;
            }

            return abonement;
        }

        /// <summary>
        /// The same begin/end split as bookings. A successful begin check stores the abonement as
        /// AccessType; an end step charges it.
        /// </summary>
        private bool ProcessCheckForAbonement(UnifiedPass inPass, Facility inFacility, bool inIsBeginPass, DateTime now, out string outResultMessage, AccountStock currAbonement)
        {
            if (inIsBeginPass)
            {
                if (CheckForAccessAbonement(inPass, currAbonement, inFacility, now, out outResultMessage))
                {
                    ((SkiPassContext)inPass.PassContext).AccessType = currAbonement;
                    return true;
                }
            }
            else if (CheckForPayAbonement(inPass, currAbonement, inFacility, now, out outResultMessage))
                return true;
            return false;
        }

        /// <summary>
        /// Throws UnknownAccessException when no service point has been set yet, and also when the
        /// id is missing from the cache.
        /// </summary>
        private AccountStock GetFacility(Int32 inFacilityId)
        {
            if (_facilities == null)
            {
                throw new UnknownAccessException(Resources.PassController_GetFacility_NoServicePoint);
            }

            try
            {
                // A missing key makes the dictionary indexer throw KeyNotFoundException, which the
                // catch wraps with the facility id in the message.
                return _facilities[inFacilityId];
            }
            catch (Exception ex)
            {
                throw new UnknownAccessException(String.Format(Resources.FacilityNotFoundForServicePointFormat, inFacilityId), ex);
            }
        }

        /// <summary>
        /// Rebuilds the cache from scratch from the checkpoint's stocks. If two stocks share a
        /// category id, the later one in the list wins. Example: stocks with category ids 7, 7 and
        /// 9 leave two entries, and key 7 holds the second stock.
        /// </summary>
        private void SetFacilityCache()
        {
            _facilities = new Dictionary<Int32, AccountStock>();

            for (Int32 i = 0, z = _servicepoint.AccountStocks.Count; i < z; i++)
            {
                AccountStock accStock = _servicepoint.AccountStocks[i];
                if (accStock is Facility || accStock is PaidZoneVisit)
                {
                    Int32 stockCatId = accStock.StockCategory.Id;
                    _facilities[stockCatId] = accStock;
                }
            }

            _logger.ToLog(this, "SetFacilityCache", "Count = {0}", _facilities.Count);
        }

        /// <summary>
        /// Runs from Ctor, so every new controller starts with the globally configured order.
        /// </summary>
        private void InitServiceProcedure()
        {
            SetServiceProcedure(GlobalConfiguration.Global.ServiceProcedure);
        }

        /// <summary>
        /// Copies the caller's list, so later changes to it have no effect here. A null argument
        /// makes AddRange throw after Clear has already run, which leaves the order empty.
        /// </summary>
        public void SetServiceProcedure(List<UInt32> inServiceProcedure)
        {
            _serviceProcedure.Clear();
            _serviceProcedure.AddRange(inServiceProcedure);
        }

        /// <summary>
        /// Stores the checkpoint and trims its super account down to the stocks the checkpoint
        /// itself lists, then rebuilds the facility cache. Heat comes last because its warm-up
        /// passes need both _servicepoint and _facilities.
        /// </summary>
        private void SetServicePoint(Checkpoint inServicePoint)
        {
            // Precondition: the checkpoint must not be null.
            Contract.Requires<ArgumentNullException>(inServicePoint != null, nameof(inServicePoint));

            _servicepoint = inServicePoint;

            SuperAccount sa = _servicepoint.SuperAccount;
            var acsForDelete = new List<AccountStock>();
            // Stocks to drop are collected first and removed afterwards, because removing them
            // while walking the list by index would skip the item after each removed one.
            for (var i = 0; i < sa.AccountStocks.Count; ++i)
            {
                var stock = sa.AccountStocks[i];
                if (!_servicepoint.AccountStocks.Contains(stock))
                {
                    acsForDelete.Add(stock);
                }
            }

            acsForDelete.ForEach(stock => sa.AccountStocks.Remove(stock));

            SetFacilityCache();

            Heat();
        }

        /// <summary>
        /// Loads the checkpoint by key. A missing checkpoint ends in a plain Exception rather than
        /// a PassException.
        /// </summary>
        public void SetServicePoint(int inServicePointId)
        {
            var serv = GetServicePoint(inServicePointId);
            if (serv == null)
            {
                throw new Exception(String.Format(Resources.ServicePointNotFoundFormat, inServicePointId));
            }
            SetServicePoint(serv);
        }

        private static Checkpoint GetServicePoint(Int32 inServicePointId)
        {
            return CheckpointAccessor.CreateInstance().SelectByKey(inServicePointId);
        }

        /// <summary>
        /// Runs one decide or sell helper and turns the outcome into a flag and a display message.
        /// Any completed call counts as success, and the result's indication, when present,
        /// replaces the pass indicator. A TerminateException gives its own display text and is not
        /// logged as an error; any other exception is logged and gets the generic text. A blank
        /// message in either case makes the finally block throw InvalidOperationException instead
        /// of returning.
        /// </summary>
        private Boolean RunMethod(UnifiedPass inPass, Func<IndicationInfo> act, out String outResultMessage)
        {
            _logger.ToLog(inPass.GetLogName(), "\t\t\tRunMethod", LOG_START);
            outResultMessage = null;

            try
            {
                // If the helper returns null, reading MessageToDisplay throws; the catch below
                // then reports a refusal with the generic message.
                var actResult = act();
                outResultMessage = actResult.MessageToDisplay;
                if (actResult.Indication != null)
                {
                    inPass.Indicate = actResult.Indication;
                    _logger.ToLog(inPass.GetLogName(), "\t\t\tRunMethod", Resources.IndicateFormat2, inPass.Indicate);
                }
                return true;
            }
            catch (Exception ex)
            {
                // TerminateException counts as an expected refusal, so only other exceptions are
                // written to the log.
                var tEx= ex as TerminateException;
                if (tEx == null)
                {
                    _logger.ToLog(inPass.GetLogName(), "\t\t\tRunMethod", ex);
                }
                outResultMessage = Resources.PassController_MSG_NO_ACCESS_STRANGE;
                if (tEx != null)
                {
                    outResultMessage = tEx.DisplayMessage;
                }
                return false;
            }
            finally
            {
                // An exception thrown from finally replaces the return value. A helper that
                // succeeds with a null or blank message therefore raises
                // InvalidOperationException, and the private TryAccess wraps it as
                // UnknownAccessException.
                if (string.IsNullOrWhiteSpace(outResultMessage))
                {
                    throw new InvalidOperationException("Не задано сообщение на дисплей");
                }

                _logger.ToLog(inPass.GetLogName(), "\t\t\tRunMethod", LOG_FINISH);
            }
        }

        #region ControlCommunication

        /// <summary>
        /// Finds the configured computer whose name matches this machine's name, ignoring case,
        /// because both sides are upper-cased invariantly. Exactly one match is required. Any
        /// failure, including a licensing refusal, is logged and gives null.
        /// </summary>
        public IComputer GetComputer()
        {
            String computerName = Environment.MachineName.ToUpperInvariant();

            List<Computer> computers;
            Computer[] computersWithCorrectName;
            // When licensing is enabled, the server requirement must be met before anything else.
            // Meeting it sets the flag that makes the finalizer disconnect later.
            if (SoftwareLicensing.Instance.IsEnabled)
            {
                String message;
                if (!SoftwareLicensing.Instance.RequireBelvinixServer(out message))
                {
                    _logger.ToLog(this, "GetComputer", message);
                    return null;
                }
                _needDisconnectFromServer = true;
            }
            try
            {
                List<CommunicationBase> cbs;
                // Only the computer list is used; the communication bases returned through the out
                // parameter are ignored.
                computers = CommunicationBaseAccessor.CreateInstance().SelectAll(out cbs);
            }
            catch (Exception ex)
            {
                _logger.ToLog(this, "GetComputer", ex);
                return null;
            }

            computersWithCorrectName = computers.Where(c => c.Name.ToUpperInvariant() == computerName).ToArray();
            // Both zero matches and several matches give null, so a duplicate name in the
            // configuration blocks the lookup.
            if (computersWithCorrectName.Length > 1)
            {
                _logger.ToLog(this, "GetComputer", String.Format("Обнаружено несколько компьютеров с именем '{0}'", computerName));
                return null;
            }
            if (computersWithCorrectName.Length == 0)
            {
                _logger.ToLog(this, "GetComputer", String.Format("Компьютеров с именем '{0}' не обнаружено", computerName));
                return null;
            }

            return computersWithCorrectName[0];
        }

        /// <summary>
        /// Builds the pass context from the card. It converts the code if the reader needs that and
        /// looks up the client. When no client is found and the reader allows card giveout, it
        /// registers the card and creates a new physical client for it. Any failure sets the deny
        /// indicator before rethrowing. A null client at the end raises NoClientException.
        /// </summary>
        public Object GetPassContext(UnifiedPass inPass)
        {
            var cardCode = inPass.CardData.CardCode;
            SuperAccount client;
            try
            {
                // в этом месте мы получаем код карты, в постоянном представлении разных моделей считывателей. 
                if (inPass.Reader.CodeConvert != ALVITIA.Common.CardStuff.CodeConvert.No)
                {
                    // The converted code is used for every later lookup and insert. The raw code
                    // is kept only for the log.
                    cardCode = CardHelper.CodeConvert(inPass.CardData.CardCode, inPass.Reader.CodeConvert, inPass.Mediatype);
                    _logger.ToLog(inPass.GetLogName(), "GetPassContext", String.Format(Resources.CardCodeConvertResultFormat, inPass.Reader.CodeConvert, inPass.CardData.CardCode, cardCode));
                }

                client = SuperAccountAccessor.CreateInstance().GetClient(cardCode);

                _logger.ToLog(inPass.GetLogName(), "GetPassContext", String.Format("{0} '{1}' {2} [{3}]", LOG_CARD_SEARCH, cardCode, (client != null) ? LOG_SUCCESS : LOG_FAIL, (client != null) ? client.GetHashCode().ToString() : String.Empty));

                // No client exists for this code, so either a card is given out to a new client,
                // or the pass is denied.
                if (client == null)
                {
                    var reader = inPass.Reader as Reader;
                    if (reader == null)
                    {
                        // Giveout settings live only on the concrete Reader type, so any other
                        // reader type is rejected here.
                        throw new ArgumentException("inPass.Reader is not readet from Ski");
                    }
                    if (reader.ExtendedData.AllowCardsGiveout)
                    {
                        _logger.ToLog(this, "GetPassContext", "\tпопытка регистрации карты");

                        var card = CardAccessor.CreateInstance().SelectByCode(cardCode);
                        // An unknown code is refused unless the reader also allows giving out
                        // unregistered cards; in that case a new card is created in memory.
                        if (card == null && !reader.ExtendedData.AllowUnknownCardsGiveout)
                        {
                            _logger.ToLog(this, "GetPassContext", "\t\tЗапрещено выдавать незарегистрированные карты");
                            throw new PassException("Карта не зарегистрирована", "Запрещено выдавать незарегистрированные карты");
                        }
                        if (card == null)
                        {
                            card = Card.CreateInstance(cardCode);
                        }
                        CardMediaType mediaType =
                            CardMediaTypeAccessor.CreateInstance().SelectByKey(reader.ExtendedData.GiveoutCardMediaTypeId);
                        // A mismatch counts only for a stored card when the reader has a giveout
                        // media type configured. A card that has just been created gets its type
                        // assigned below instead.
                        if ((mediaType != null) && card.IsCommitted && !mediaType.Equals(card.MediaType))
                        {
                            string messageToLog = string.Format("Карта типа {0}, требуется тип {1}", card.MediaType.Name, mediaType.Name);
                            _logger.ToLog(this, "GetPassContext", "\t\t{0}", messageToLog);
                            throw new PassException("Неверный тип карты", messageToLog);
                        }
                        // A card with no stored media type takes the reader's configured type.
                        // Without one, it takes the first type in SelectAll order whose Match
                        // accepts the code.
                        if (card.MediaType.IsNotCommitted)
                        {
                            if (mediaType != null)
                            {
                                card.MediaType = mediaType;
                            }
                            else
                            {
                                List<CardMediaType> mediaTypes = CardMediaTypeAccessor.CreateInstance().SelectAll();
                                foreach (CardMediaType cardMediaType in mediaTypes)
                                {
                                    if (cardMediaType.Match(cardCode))
                                    {
                                        card.MediaType = cardMediaType;
                                        break;
                                    }
                                }
                            }
                        }
                        // If neither source supplied a media type, the card cannot be given out
                        // and the pass is refused.
                        if (card.MediaType.IsNotCommitted)
                        {
                            _logger.ToLog(this, "GetPassContext", "\t\t{0}", "Не определен тип карты");
                            throw new PassException("Не определен тип карты", "Не определен тип карты");
                        }
                        // Only cards that are not yet stored are inserted, owned by the
                        // checkpoint's super account, so that GiveCard hands them from the
                        // checkpoint to the new client.
                        if (card.IsNotCommitted)
                        {
                            card.Owner = this._servicepoint.SuperAccount;
                            CardAccessor.CreateInstance().Insert(card);
                        }
                        // The new client is stored before GiveCard, so the card is handed to a
                        // committed account.
                        client = SuperAccount.CreateInstance();
                        client.Type = SuperAccountType.Physical;
                        SuperAccountAccessor.CreateInstance().Insert(client);
                        _seller.GiveCard(card, this._servicepoint, client);
                    }
                    else
                    {
                        // Without giveout, only the indicator is set here. The client stays null,
                        // and the check below throws NoClientException outside the try, so it is
                        // not wrapped.
                        inPass.Indicate = BlocksHelper.DenyIndicate;
                        _logger.ToLog(inPass.GetLogName(), "GetPassContext", String.Format(Resources.IndicateFormat2, inPass.Indicate));
                    }
                }
            }
            catch (PassException p)
            {
                inPass.Indicate = BlocksHelper.DenyIndicate;
                _logger.ToLog(inPass.GetLogName(), "GetPassContext", String.Format(Resources.IndicateFormat2, inPass.Indicate));
                _logger.ToLog(inPass.GetLogName(), "GetPassContext", p);
                throw;
            }
            catch (Exception ex)
            {
                inPass.Indicate = BlocksHelper.DenyIndicate;
                _logger.ToLog(inPass.GetLogName(), "GetPassContext", String.Format(Resources.IndicateFormat2, inPass.Indicate));
                _logger.ToLog(inPass.GetLogName(), "GetPassContext", ex);
                throw new UnknownAccessException(Resources.ErrorGettingClientSA + ex.Message, ex);
            }

            // When giveout created a client, this is skipped and the context below holds the new
            // client.
            if (client == null)
            {
                throw new NoClientException(string.Format(Resources.ClientNotFoundFormat, cardCode));
            }

            // The returned context always holds the client and the current checkpoint. AccessType
            // and Stack are filled in later by the access checks.
            return new SkiPassContext { Client = client, ServicePoint = this._servicepoint };
        }

        /// <summary>
        /// The time source for clamping offline passes and for ShouldGetCard.
        /// </summary>
        public DateTime GetTime()
        {
            return DateTimeExtensions.Now;
        }

        /// <summary>
        /// The entry point for each reader event. Time-stop readers take their own path. Readers
        /// with FacilityId 0 never grant access and only show client information. Otherwise
        /// CurrAction must be exactly Begin for the first event, or Begin|SuccessBegin|End for the
        /// second; any other state is refused.
        /// </summary>
        public void TryAccess(UnifiedPass inPass)
        {
            // The time is computed once and used for every check of this event, including the
            // information-only branch.
            var passTime = GetPassTime(inPass);

            var reader = ((Reader)inPass.Reader);
            // A time-stop reader handles the event completely in ProcessTimeStop and never reaches
            // the facility or paid-zone checks.
            if (reader.ExtendedData.UseForTimeStops)
            {
                ProcessTimeStop(inPass);
                return;
            }
            // Facility 0 means the reader grants nothing: the pass is refused without any
            // indicator and only the informational message is shown.
            if (reader.FacilityId == 0)
            {
                inPass.Accessed = false;
                inPass.Indicate = Indicate.NoIndicate;
                BuildDisplayMessage(inPass, passTime);
                return;
            }

            // Despite the variable names, the first holds MessageHelper.DefaultDeny() and the
            // second MessageHelper.DefaultAccess(). Each is used only when it is not empty.
            var accessSensorMessage = MessageHelper.DefaultDeny();
            var denySensorMessage = MessageHelper.DefaultAccess();
            try
            {
                // An exact comparison, so a pass that already carries other flags does not count
                // as a begin.
                if (inPass.CurrAction == UPassAction.Begin)
                {
                    TryAccess(inPass, true, passTime);
                    if (inPass.Accessed)
                    {
                        // Uses the current time from GetTime, not the pass time computed above.
                        inPass.ShouldGetCard = BlocksHelper.ShouldGetCard(inPass, GetTime());
                    }
                    // A non-empty default deny text replaces whatever refusal text the checks
                    // produced.
                    if (!inPass.Accessed && !String.IsNullOrEmpty(accessSensorMessage))
                    {
                        _logger.ToLog(inPass.GetLogName(), "TryAccess", "Подстановка сообщения по умолчанию {0}", accessSensorMessage);
                        inPass.Message = accessSensorMessage;
                    }
                    // A non-empty default access text likewise replaces the success text from the
                    // checks.
                    if (inPass.Accessed && !String.IsNullOrEmpty(denySensorMessage))
                    {
                        _logger.ToLog(inPass.GetLogName(), "TryAccess", "Подстановка сообщения по умолчанию {0}", denySensorMessage);
                        inPass.Message = denySensorMessage;
                    }
                }
                else if (inPass.CurrAction == (UPassAction.Begin | UPassAction.SuccessBegin | UPassAction.End))
                {
                    // The end step only needs the begin flags left behind by the first call; the
                    // result of the end step is not replaced with a default text.
                    TryAccess(inPass, false, passTime);
                }
                else
                {
                    throw new PassException("Неожиданное состояние прохода: " + inPass.CurrAction);
                }
            }
            catch (PassException e)
            {
                // The refusal is rethrown with the default deny text for display, while the
                // original message and exception travel along inside it.
                if (!String.IsNullOrEmpty(accessSensorMessage))
                {
                    _logger.ToLog(inPass.GetLogName(), "TryAccess", "Подстановка сообщения по умолчанию {0}", accessSensorMessage);
                    throw new PassException(accessSensorMessage, e.Message, e);
                }
                throw;
            }
        }

        /// <summary>
        /// Handles readers used for time stops. An entry reader starts a client's stop, and an exit
        /// reader ends the stop that is open. The begin step only announces the stop, and the end
        /// step records it through SuperAccountTimeStopController. Exceptions deny the pass instead
        /// of propagating.
        /// </summary>
        private void ProcessTimeStop(UnifiedPass inPass)
        {
            try
            {
                // The same two exact CurrAction states as the public TryAccess decide which step
                // this is.
                var begin = inPass.CurrAction == UPassAction.Begin;
                var end = inPass.CurrAction == (UPassAction.Begin | UPassAction.SuccessBegin | UPassAction.End);

                var skiReader = (Reader)inPass.Reader;
                var skiPassContext = (SkiPassContext)inPass.PassContext;

                // Facility 0 is passed on as null, while the category lookup below still uses the
                // raw id, so a missing category gives Unknown and an empty name.
                var facilityId = skiReader.FacilityId == 0 ? (int?)null : skiReader.FacilityId;
                var facility = CategoryAccessor.CreateInstance().SelectByKey(skiReader.FacilityId);
                var facilityType = facility != null ? facility.StockType : StockName.Unknown;
                var scope = skiReader.ExtendedData.TimeStopScope;
                var clientId = skiPassContext.Client.Id;
                var facilityName = facility != null ? facility.Name : "";
                // Truncation drops fractions of a second. Example: 12:00:05.730 becomes 12:00:05.
                // The stop is recorded and shown at that value.
                var now = inPass.PassTime.Truncate(TimeSpan.TicksPerSecond);

                // Any other action state returns without touching the pass and without adding a
                // success flag.
                if (!begin && !end)
                {
                    return;
                }

                // On an entry reader the stop is created only at the end step; the begin step just
                // logs the plan.
                if (skiReader.Entry == EntryType.Entry)
                {
                    if (begin)
                    {
                        _logger.ToLog(this, "ProcessTimeStop", "Планирование приостановки для клиента {0}, областью {1}, услуга {2} с {3:G}", clientId, scope, facilityName, now);
                    }
                    if (end)
                    {
                        _logger.ToLog(this, "ProcessTimeStop", "Приостановка для клиента {0}, областью {1}, услуга {2} с {3:G}", clientId, scope, facilityName, now);
                        SuperAccountTimeStopController.From(now, clientId, scope, facilityType, facilityId, skiReader.Id);
                    }
                    // Both steps of an entry reader report success and show the start of the stop.
                    inPass.Accessed = true;
                    inPass.Message = MessageHelper.BeginClientTimeStop(now, facilityName);
                }
                else
                {
                    // On an exit reader, the begin step fetches the open stop to show when it
                    // began. The end step closes it, and the shown duration is now minus the
                    // stop's From.
                    SuperAccountTimeStop ts = null;
                    if (begin)
                    {
                        _logger.ToLog(this, "ProcessTimeStop", "Планирование завершения приостановки для клиента {0}, областью {1}, услуга {2} до {3:G}", clientId, scope, facilityName, now);
                        ts = SuperAccountTimeStopController.GetOpen(clientId, scope, facilityType, facilityId);
                        _logger.ToLog(this, "ProcessTimeStop", "\t c {0:G} по {1:G}", ts.From, now);
                    }
                    if (end)
                    {
                        _logger.ToLog(this, "ProcessTimeStop", "Завершение приостановки для клиента {0}, областью {1}, услуга {2} до {3:G}", clientId, scope, facilityName, now);
                        ts = SuperAccountTimeStopController.To(now, clientId, scope, facilityType, facilityId, skiReader.Id);
                        _logger.ToLog(this, "ProcessTimeStop", "\t c {0:G} по {1:G}", ts.From, now);
                    }
                    inPass.Accessed = true;
                    inPass.Message = MessageHelper.EndClientTimeStop(ts.From, now, facilityName, ReportsHelper.GetUserFriendlyDurationValue(now - ts.From));
                }
                // Как и обычный проход, начало оставляет флаг успеха, по которому TryAccess узнаёт конец прохода
                inPass.CurrAction |= begin ? UPassAction.SuccessBegin : UPassAction.SuccessEnd;
            }
            catch (TerminateException te)
            {
                // A TerminateException is an expected refusal: its display text goes to the
                // reader.
                _logger.ToLog(this, "ProcessTimeStop", te);
                inPass.Accessed = false;
                inPass.Message = te.DisplayMessage;
                inPass.Indicate = BlocksHelper.DenyIndicate;
            }
            catch (Exception e)
            {
                // For any other exception, its raw message is shown on the reader display.
                _logger.ToLog(this, "ProcessTimeStop", e);
                inPass.Accessed = false;
                inPass.Message = e.Message;
                inPass.Indicate = BlocksHelper.DenyIndicate;
            }
        }

        /// <summary>
        /// Decides which time every check of a pass uses. Only offline events can be later than the
        /// server clock, and those are clamped to it. Example: an offline event stamped 10:05 while
        /// the server reads 10:03 is processed at 10:03.
        /// </summary>
        private DateTime GetPassTime(UnifiedPass inPass)
        {
            if (!UseServerTimeForFuturePasses)
            {
                return inPass.PassTime;
            }

            // Online events are always used as they are.
            if (inPass is OfflinePass)
            {
                var controllerBaseTime = this.GetTime();
                if (inPass.PassTime > controllerBaseTime)
                {
                    _logger.ToLog(inPass.GetLogName(), "GetPassTime", "Время события контроллера ({0}) больше текущего ({1}), использовано текущее время", inPass.PassTime, controllerBaseTime);
                    return controllerBaseTime;
                }
                else
                {
                    // Время контроллера корректно и не может обогнать текущее время
                    return inPass.PassTime;
                }
            }
            else
            {
                // Событие может быть из будующего только для офлайнов
                return inPass.PassTime;
            }
        }

        /// <summary>
        /// Reads the global WCF security mode and this machine's config item for the SlaveTerminal
        /// module. The machine name is passed as is here, without the upper-casing GetComputer
        /// applies.
        /// </summary>
        public IControlCommunicationConfig GetCtrlCommConfig(out SecurityMode outWcfSecMode)
        {
            outWcfSecMode = GlobalConfiguration.Global.WCFSecurityMode;
            return GlobalConfiguration.Global.GetDashConfigItem(Belvinix.Common.Misc.ControlCommunication.SkiModule.SlaveTerminal, Environment.MachineName);
        }

        #endregion

        #region Проверки при начале прохода

        /// <summary>
        /// Decides entry into a paid zone without charging. A reader tied to an activity and an
        /// activity place first tries a booking decision. The classic decision runs only while
        /// AccessType is still null. The chosen access type is kept in the context for the sell
        /// step.
        /// </summary>
        private bool CheckForZoneAccessEnter(UnifiedPass inPass, PaidZone inPaidZone, DateTime inPassTime, out String outResultMessage)
        {
            Boolean result = RunMethod(
                inPass,
                () =>
                {
                    var skiPassContext = inPass.PassContext as SkiPassContext;
                    if (skiPassContext == null)
                    {
                        throw new NullReferenceException("skiPassContext == null");
                    }

                    var skiReader = GetSkiReader(inPass);
                    SuperAccount client = skiPassContext.Client;
                    PaidZoneDecideResult dr = null;

                    var offline = inPass is OfflinePass;

                    // A booking decision is tried first, and its BookingAccessType may be null
                    // when no booking applies.
                    if (IsPlaceBooking(skiReader))
                    {
                        var place = skiReader.Place;
                        var activityPlaceId = skiReader.ActivityPlaceId;
                        var activityId = skiReader.ActivityId;
                        dr = DecidePaidZoneEnter.Decide(_servicepoint, client, inPassTime, offline, place, activityPlaceId, activityId, inPaidZone);
                        skiPassContext.AccessType = dr.BookingAccessType;
                    }
                    // The fallback relies on AccessType being null here; a context that arrives
                    // with an access type already set, on a reader without bookings, skips both
                    // decisions.
                    if (skiPassContext.AccessType == null)
                    {
                        dr = DecidePaidZoneEnter.Decide(_servicepoint, client, inPaidZone, null, inPassTime, offline, true);
                        skiPassContext.AccessType = dr.ClassicAccessType;
                    }

                    return dr;
                },
                out outResultMessage
            );

            _logger.ToLog(inPass.GetLogName(), "\t\tDecidePaidZoneEnter", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Decides exit from a paid zone in the same booking-first order as entry. It passes the
        /// reader's close-account setting as expectClose, and keeps the decision's transaction
        /// stack in the context.
        /// </summary>
        private bool CheckForZoneAccessExit(UnifiedPass inPass, PaidZone inPaidZone, DateTime inPassTime, out String outResultMessage)
        {
            Boolean result = RunMethod(
                inPass,
                () =>
                {
                    var skiPassContext = inPass.PassContext as SkiPassContext;
                    if (skiPassContext == null)
                    {
                        throw new NullReferenceException("skiPassContext == null");
                    }
                    var skiReader = GetSkiReader(inPass);
                    SuperAccount client = skiPassContext.Client;
                    Geography place = skiReader.Place;
                    var closeClientAccount = skiReader.CloseClientAccount;

                    PaidZoneDecideResult dr = null;
                    var offline = inPass is OfflinePass;

                    if (IsPlaceBooking(skiReader))
                    {
                        var activityId = skiReader.ActivityId;
                        var activityPlaceId = skiReader.ActivityPlaceId;
                        // The reader's CloseClientAccount is passed so that the exit decision can
                        // take a following account close into account.
                        dr = DecidePaidZoneExit.Decide(_servicepoint, client, inPaidZone, inPassTime, offline, place, activityPlaceId, activityId, true, expectClose: closeClientAccount);
                        skiPassContext.AccessType = dr.BookingAccessType;
                    }
                    if (skiPassContext.AccessType == null)
                    {
                        dr = DecidePaidZoneExit.Decide(_servicepoint, client, inPaidZone, null, inPassTime, offline, true, expectClose: closeClientAccount);
                        skiPassContext.AccessType = dr.ClassicAccessType;
                    }

                    // A null result becomes a PassException, which RunMethod reports as a refusal
                    // with the generic message.
                    if (dr == null)
                    {
                        throw new PassException("Не выполнена проверка доступа");
                    }
                    skiPassContext.Stack = dr.TransactionStack;
                    return dr;
                },
                out outResultMessage
            );

            _logger.ToLog(inPass.GetLogName(), "\t\tDecidePaidZoneExit", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// A reader counts as a place-booking reader only when both ids are positive. Example:
        /// ActivityId 5 with ActivityPlaceId 0 gives false.
        /// </summary>
        private static Boolean IsPlaceBooking(Reader reader)
        {
            Contract.Requires<ArgumentNullException>(reader != null, nameof(reader));

            var result = reader.ActivityId > 0 && reader.ActivityPlaceId > 0;
            return result;
        }

        #endregion
        #region Продажа при начале прохода

        /// <summary>
        /// Sells entry into a paid zone. A booking reader tries a booking sale first and falls back
        /// to the classic sale when no booking access type comes back. The resulting stack is
        /// stored in the context even after a refusal.
        /// </summary>
        private bool CheckForZoneSellEnter(UnifiedPass inPass, PaidZone inPaidZone, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            var skiPassContext = (SkiPassContext)inPass.PassContext;
            Boolean result = RunMethod(
                inPass,
                () =>
                {
                    if (skiPassContext == null)
                    {
                        throw new NullReferenceException("skiPassContext == null");
                    }

                    var skiReader = GetSkiReader(inPass);
                    Geography place = skiReader.Place;
                    PaidZoneDecideResult dr;
                    SuperAccount client = skiPassContext.Client;
                    Boolean offline = inPass is OfflinePass;

                    // Unlike the decide step, this sale picks its branch only from the reader, not
                    // from AccessType already in the context.
                    if (IsPlaceBooking(skiReader))
                    {
                        var activityId = skiReader.ActivityId;
                        var activityPlaceId = skiReader.ActivityPlaceId;
                        dr = FullPaidZoneEnter.Sell(_servicepoint, client, inPassTime, offline, place, activityPlaceId, activityId, inPaidZone);
                        var bookingAccessType = dr.BookingAccessType;
                        if (bookingAccessType == null)
                        {
                            dr = FullPaidZoneEnter.Sell(_servicepoint, client, inPaidZone, null, inPassTime, offline, place, ref ts);
                            bookingAccessType = dr.ClassicAccessType;
                        }

                        skiPassContext.AccessType = bookingAccessType;
                    }
                    else
                    {
                        dr = FullPaidZoneEnter.Sell(_servicepoint, client, inPaidZone, null, inPassTime, offline, place, ref ts);
                        skiPassContext.AccessType = dr.ClassicAccessType;
                    }

                    // ts is taken from the last result. If the helper threw before this line, ts
                    // keeps whatever the ref call left, possibly null.
                    ts = dr.TransactionStack;
                    return dr;
                },
                out outResultMessage
            );

            // Assigned after RunMethod, so a refused sale still leaves its stack, or null, in the
            // context.
            skiPassContext.Stack = ts;
            _logger.ToLog(inPass.GetLogName(), "\t\tFullPaidZoneEnter", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Sells exit from a paid zone, booking first as on entry. The reader's close-account flag
        /// is passed to both sale paths, and the resulting stack is stored in the context.
        /// </summary>
        private bool CheckForZoneSellExit(UnifiedPass inPass, PaidZone inPaidZone, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;

            Boolean result = RunMethod(
                inPass,
                () =>
                {
                    var skiReader = GetSkiReader(inPass);
                    var place = skiReader.Place;
                    SuperAccount client = skiPassContext.Client;

                    PaidZoneDecideResult dr = null;
                    // Always null here, so the classic exit sale receives no account for bonuses.
                    SuperAccount shouldGetBonus = null;
                    var closeClientAccount = skiReader.CloseClientAccount;
                    var offline = inPass is OfflinePass;
                    AccountStock accessType = null;
                    if (IsPlaceBooking(skiReader))
                    {
                        var activityId = skiReader.ActivityId;
                        var activityPlaceId = skiReader.ActivityPlaceId;
                        dr = FullPaidZoneExit.Sell(_servicepoint, client, inPaidZone, inPassTime, offline, place, activityPlaceId, activityId, expectClose: closeClientAccount);
                        accessType = dr.BookingAccessType;
                    }
                    // Also covers booking readers whose booking sale returned no booking access
                    // type.
                    if (accessType == null)
                    {
                        dr = FullPaidZoneExit.Sell(_servicepoint, client, shouldGetBonus, inPaidZone, false, inPassTime, offline, place, ref ts, closeClientAccount);
                        accessType = dr.ClassicAccessType;
                    }

                    skiPassContext.AccessType = accessType;
                    ts = dr.TransactionStack;

                    return dr;
                },
                out outResultMessage
            );

            skiPassContext.Stack = ts;
            _logger.ToLog(inPass.GetLogName(), "\t\tFullPaidZoneExit", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Throws a PassException when the pass did not come from the concrete Reader type, because
        /// the place and activity fields are needed.
        /// </summary>
        private static Reader GetSkiReader(UnifiedPass inPass)
        {
            var skiReader = inPass.Reader as Reader;
            if (skiReader == null)
            {
                throw new PassException("Неизвестный считыватель", "Считыватель не от Барса");
            }
            return skiReader;
        }

        #endregion

        #region Деньги

        /// <summary>
        /// Only decides whether money covers the facility. The stack and the moneyUsed flag are
        /// local and dropped, so nothing is charged here.
        /// </summary>
        private bool CheckForAccessMoney(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            Boolean moneyUsed;
            TransactionStack ts = null;

            Boolean result = RunMethod(
                inPass,
                () => DecideFacilityForMoney.Decide(
                    _servicepoint,
                    ((SkiPassContext)inPass.PassContext).Client,
                    inFacility,
                    (Money)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    ref ts,
                    out moneyUsed
                ),
                out outResultMessage
            );

            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForAccessMoney", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Charges the facility to the given money stock at the reader's place. The stack is stored
        /// in the context, and a successful online charge is reported to BlocksHelper.AfterPass.
        /// </summary>
        private bool CheckForPayMoney(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;

            Boolean result = RunMethod(
                inPass,
                () => SellFacilityForMoney.Sell(
                    this._servicepoint,
                    skiPassContext.Client,
                    inFacility,
                    (Money)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    ((Reader)inPass.Reader).Place,
                    ref ts
                ),
                out outResultMessage
            );

            skiPassContext.Stack = ts;
            if (result && !(inPass is OfflinePass))
            {
                BlocksHelper.AfterPass(inPass, inClientStock, inPassTime);
            }
            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForPayMoney", $"{(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        #endregion

        #region Абонементы

        /// <summary>
        /// Decides access with an abonement without charging. The stack filled by the helper is
        /// local and dropped afterwards.
        /// </summary>
        private bool CheckForAccessAbonement(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            Boolean result = RunMethod(
                inPass,
                () => DecideFacilityForAbonement.Decide(
                    this._servicepoint,
                    ((SkiPassContext)inPass.PassContext).Client,
                    inFacility,
                    (Abonement)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    true,
                    ref ts
                ),
                out outResultMessage
            );

            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForAccessAbonement", $"({inClientStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Charges the facility to the abonement at the reader's place. It stores the stack in the
        /// context and, for successful online passes only, calls BlocksHelper.AfterPass.
        /// </summary>
        private bool CheckForPayAbonement(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;
            Boolean result = RunMethod(
                inPass,
                () => SellFacilityForAbonement.Sell(
                    this._servicepoint,
                    skiPassContext.Client,
                    inFacility,
                    (Abonement)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    ((Reader)inPass.Reader).Place,
                    ref ts
                ),
                out outResultMessage
            );

            skiPassContext.Stack = ts;
            if (result && !(inPass is OfflinePass))
            {
                BlocksHelper.AfterPass(inPass, inClientStock, inPassTime);
            }
            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForPayAbonement", $"({inClientStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        #endregion

        #region Счетные билеты

        /// <summary>
        /// Decides access with a count ticket without charging. Like the other decide wrappers, it
        /// drops its stack.
        /// </summary>
        private bool CheckForAccessCountTicket(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;

            Boolean result = RunMethod(
                inPass,
                () => DecideFacilityForTicket.Decide(
                    _servicepoint,
                    ((SkiPassContext)inPass.PassContext).Client,
                    inFacility,
                    (CountTicket)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    true,
                    ref ts
                ),
                out outResultMessage
            );

            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForAccessCountTicket", $"({inClientStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        /// <summary>
        /// Charges the facility to the count ticket. The stack goes into the context, and AfterPass
        /// runs only for successful online passes.
        /// </summary>
        private bool CheckForPayCountTicket(UnifiedPass inPass, AccountStock inClientStock, Facility inFacility, DateTime inPassTime, out String outResultMessage)
        {
            TransactionStack ts = null;
            SkiPassContext skiPassContext = (SkiPassContext)inPass.PassContext;

            Boolean result = RunMethod(
                inPass,
                () => SellFacilityForTicket.Sell(
                    this._servicepoint,
                    skiPassContext.Client,
                    inFacility,
                    (CountTicket)inClientStock,
                    inPassTime,
                    inPass is OfflinePass,
                    ((Reader)inPass.Reader).Place,
                    ref ts
                ),
                out outResultMessage
            );

            skiPassContext.Stack = ts;
            if (result && !(inPass is OfflinePass))
            {
                BlocksHelper.AfterPass(inPass, inClientStock, inPassTime);
            }
            _logger.ToLog(inPass.GetLogName(), "\t\tCheckForPayCountTicket", $"({inClientStock.Name}) {(result ? LOG_SUCCESS : LOG_FAIL)} {outResultMessage}");
            return result;
        }

        #endregion

        #region Локальные вспомогательные методы

        /// <summary>
        /// Returns only active abonements, in the order of the client's account stocks.
        /// </summary>
        private static List<AccountStock> GetClientAbonementList(SuperAccount inClient)
        {
            var abms = inClient.AccountStocks
                .Where(ast =>
                {
                    var asAsAbm = ast as Abonement;
                    return asAsAbm != null && ast.IsActive;
                });

            return abms.ToList();
        }

        /// <summary>
        /// Returns only active count tickets, in account-stock order.
        /// </summary>
        private static List<AccountStock> GetClientCountTicketList(SuperAccount inClient)
        {
            var ctis = inClient.AccountStocks
                .Where(ctick =>
                {
                    return (ctick is CountTicket) && ctick.IsActive;
                });

            return ctis.ToList();
        }

        /// <summary>
        /// Unlike the abonement and count-ticket lists, money stocks are not filtered by IsActive.
        /// </summary>
        private static List<AccountStock> GetClientMoneyList(SuperAccount inClient)
        {
            var coll = inClient.AccountStocks.Where(mon => mon is Money);

            return coll.ToList();
        }

        #endregion
    }
}
