/*
 * Exposes a client card account to COM callers at a cash desk: a caller can look up its balance,
 * sell or return against it, count cards and read a sale counter pushed to a monitoring dashboard.
 * InitDbConnection must run first, because it registers the connection string every later database
 * call relies on and, when a dashboard config exists, starts the control service and a timer. Sell
 * and Return take the same path: they resolve the client through GetCard, build a Cashier for the
 * desk id, pick the desk's active countable good, post transactions and write the caller's transId
 * into each master transaction's ExternalId. A non-empty transId already stored makes a later call
 * return OK without posting again. Money crosses the interface as long hundredths of the stored
 * decimal values, and the public methods, apart from GetCardCount, catch and log exceptions and
 * return OK or Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.ControlCommunication;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.SkiKassir;
using ALVITIA.Common.ControlService;
using ALVITIA.Common.Log;

namespace Belvinix.CashDesk.External
{
    
    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented interfaces to COM clients, and the Guid
    /// fixes the class identifier they create it by.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FFB958FE-E84B-46bd-8603-69BC002804D4")]
    public class AXFarCards : IAXFarCards, IAXFarCards2, IAXFarCards3
    {
        /// <summary>
        /// выполнение без ошибок
        /// </summary>
        public const int OK = 0;

        /// <summary>
        /// ошибка
        /// </summary>
        public const int Fail = 1;

        private static Dictionary<int, Cashier> _cashiers = new Dictionary<int, Cashier>();

        /// <summary>
        /// Shared by every method for tracing and exceptions; Dispose releases it, so the object is
        /// not usable afterwards.
        /// </summary>
        private readonly SimpleLogger _log = new SimpleLogger();
        /// <summary>
        /// Stays null unless InitDbConnection found a dashboard config; Dispose stops it and sets
        /// it back to null.
        /// </summary>
        private ControlServiceManager _dashboard;
        private DashConfigItem _dashConfig;
        private Timer _dashTimer;
        /// <summary>
        /// Raised only by a Sell that posted a new transaction, and never reset in this class;
        /// NotifyDashboard reports its current value.
        /// </summary>
        private int _sellCounter;

        /// <summary>
        /// Sends one OK status entry stamped with local time and the current sale count to all
        /// connected monitors. It runs from the timer and from ClientConnected, both wired only
        /// after _dashConfig and _dashboard are assigned.
        /// </summary>
        private void NotifyDashboard()
        {
            var message = new ControlMessage(ControlServiceManager.MAIN_DASH_ID, _dashConfig.Caption);
            message.Infos.Add(new ControlInfo(DateTimeExtensions.LocalNow, ControlStatus.OK, 
                string.Format("Кол-во продаж: {0}", _sellCounter)));
            _dashboard.SendMonitorInfoAll(message);
        }

        /// <summary>
        /// инициализация параметров работы
        /// </summary>
        /// <param name="connectionString">строка соединения с БД</param>
        public void InitDbConnection(string connectionString)
        {
            // Any failure here is logged and swallowed, so the caller gets no signal and the
            // dashboard may be left unstarted.
            try
            {
                _log.ToLog(this, "InitDbConnection", "Инициализация соединения с БД");
                // Registered before the time service and global configuration are read, since
                // those come from the same database.
                DbManager.AddConnectionString(connectionString);
                DateTimeExtensions.SetDbTimeService();

                var config = Configuration<GlobalConfiguration, EmptyConfig>.Global.GetDashConfigItem(Belvinix.Common.Misc.ControlCommunication.SkiModule.DASH_EXTPOS);
                // With no config, neither the dashboard nor the timer exists and NotifyDashboard
                // never runs.
                if (config != null)
                {
                    _dashConfig = config;
                    _dashboard = new ControlServiceManager(_log, config.Host, config.Name, config.Port);
                    // A monitor that connects gets a snapshot at once instead of waiting for the
                    // next tick.
                    _dashboard.ClientConnected += _ => NotifyDashboard();
                    _dashboard.Security = Configuration<GlobalConfiguration, EmptyConfig>.Global.WCFSecurityMode;
                    _dashboard.Enabled = true;
                    _dashboard.Start();
                    // Ticks every 5000 ms, with the first tick due immediately.
                    _dashTimer = new Timer(_ => NotifyDashboard(), null, 0, 5000);
                }
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "InitDbConnection", ex);
            }
        }

        /// <summary>
        /// получение информации по картам
        /// </summary>
        /// <param name="card">номер карты</param>
        /// <param name="isActive">карта активна</param>
        /// <param name="discountNumber">номер скидки</param>
        /// <param name="amount">деньги на карте</param>
        /// <param name="ownerName">владелец карты</param>
        /// <param name="clientId">электронный ключ клиента</param>
        /// <param name="isTemplate">шаблон (не привязанная к клиенту карта)</param>
        /// <param name="cashdeskId">код кассы</param>
        /// <returns>результат выполнения:<c>верно</c> - нормально, <c>ложно</c> - карта не найдена</returns>
        public int GetCardInfo(string card, bool isTemplate, int cashDeskId, out bool isActive, out int discountNumber,
                               out long amount, ref string ownerName, ref int clientId)
        {
            // The bonus balance is fetched and discarded, so callers of this overload see only the
            // money-plus-credit amount.
            long bonusAmount;
            return GetCardInfo(card, isTemplate, cashDeskId, out isActive, out discountNumber, out amount, out bonusAmount, ref ownerName, ref clientId);
        }

        /// <summary>
        /// получение информации по картам
        /// </summary>
        /// <param name="card">номер карты</param>
        /// <param name="isActive">карта активна</param>
        /// <param name="discountNumber">номер скидки</param>
        /// <param name="amount">деньги на карте</param>
        /// <param name="ownerName">владелец карты</param>
        /// <param name="clientId">электронный ключ клиента</param>
        /// <param name="isTemplate">шаблон (не привязанная к клиенту карта)</param>
        /// <param name="cashdeskId">код кассы</param>
        /// <param name="bonusAmount">бонусы на карте</param>
        /// <returns>результат выполнения:<c>верно</c> - нормально, <c>ложно</c> - карта не найдена</returns>
        public int GetCardInfo(string card, bool isTemplate, int cashDeskId, out bool isActive, out int discountNumber, 
            out long amount, out long bonusAmount, ref string ownerName, ref int clientId)
        {
            try
            {
                _log.ToLog(this, "GetCardInfo", "Получение информации по карте: {0}, шаблон: {1}, касса: {2}",
                    card, isTemplate, cashDeskId);
                // Outputs are set before any lookup so that each early Fail still returns defined
                // values; clientId keeps the caller's value on those paths.
                isActive = false;
                discountNumber = 0;
                amount = 0;
                ownerName = "";
                bonusAmount = 0;
                SuperAccount client;
                // A non-zero clientId wins over the card code; see GetCard for the conditions a
                // found account must meet.
                if (!GetCard(card, clientId, isTemplate, out client))
                {
                    _log.ToLog(this, "GetCardInfo", "\tкарта не найдена");
                    return Fail;
                }
                var money = client.FindFirst<Money>();
                var cashier = GetCashier(cashDeskId);
                if (cashier == null)
                {
                    _log.ToLog(this, "GetCardInfo", "\tкасса не найдена");
                    return Fail;
                }
                
                discountNumber = 0;
                isActive = !client.IsBlocked;
                // Decimal balance becomes hundredths and the cast truncates, e.g. 12.345 gives
                // 1234.5 and then 1234.
                amount = money == null ? 0 : (long)(money.Amount * 100);
                // Adds the overdraft the price rules allow, so the reported amount is what can be
                // spent, not only the stored balance.
                amount += GetCredit(cashier, client);

                clientId = client.Id;
                bonusAmount = (long)(client.BonusAmount * 100);
                // Bonus is reported as zero whenever the desk has no bonus setting, whatever the
                // account holds.
                if (cashier.CashDesk.Bonus == null)
                    bonusAmount = 0;
                var pi = client.PersonalInfo;
                // Only the first active discount counts; its type's ExternalId is the number the
                // caller receives.
                var discount = client.FindAll<Discount>().FirstOrDefault(a => a.IsActive);
                if (discount != null)
                    discountNumber = discount.DiscountType.ExternalId;
                ownerName = pi != null ? pi.ShortName : "";
                _log.ToLog(this, "GetCardInfo",
                    "\tнайдена: состояние счета: {0} (бонусы {4}) активен: {1} имя: {2}, скидка {5} ({6}), Id: {3}",
                    amount, isActive, ownerName, clientId, bonusAmount, discountNumber, discount != null ? discount.StockCategory.Name : "<нет>");
                return OK;
            }
            catch (Exception ex)
            {
                // An exception resets every output, including clientId, unlike the not-found path.
                _log.ToLog(this, "GetCardInfo", ex);
                isActive = false;
                amount = 0;
                ownerName = string.Empty;
                discountNumber = 0;
                clientId = 0;
                bonusAmount = 0;
                return Fail;
            }
        }

        /// <summary>
        /// получение суммы кредита
        /// </summary>
        /// <param name="cashier"></param>
        /// <param name="client"></param>
        /// <returns></returns>
        private long GetCredit(Cashier cashier, SuperAccount client)
        {
            // Prices one unit of the desk's active good for this client at the current moment and,
            // if the rules allow it, returns the overdraft in hundredths, e.g. 500.00 gives 50000.
            // A missing good or any exception gives 0, so a pricing failure only hides the credit
            // instead of failing the lookup.
            try
            {
                var good = GetGood(cashier.CashDesk);
                if (good == null)
                    return 0;
                var dt = DateTimeExtensions.Now;
                var pc = PriceManager.Instance.InitPriceContext(good.StockCategory, null, null,
                                                                decimal.One, dt, dt, dt, client);
                var ps = PriceManager.Instance.Calculate(pc);
                var credit = ps.Allow ? (long)(ps.Overdraft*100) : 0;
                _log.ToLog(this, "GetCredit", "\t\tсумма кредита: {0} (разрешен: {1})", credit, ps.Allow);
                return credit;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// проведение платежа по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <param name="transId">уникальный код транзакции</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId)
        {
            return Sell(card, clientId, isTemplate, cashDeskId, amount, 0, transId);
        }

        public int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount, long bonusAmount, string transId)
        {
            try
            {
                _log.ToLog(this, "Sell",
                    "Оформление продажи карта: {0} шаблон: {1} касса: {2} сумма: {3}, бонусами: {6}, Id: {4}, тр-я: {5}",
                    card, isTemplate, cashDeskId, amount, clientId, transId, bonusAmount);
                // Idempotency check: a non-empty transId already stored on a master transaction
                // makes the call succeed without a second debit.
                if (TransExcists(transId))
                    return OK;
                SuperAccount client;
                if (!GetCard(card, clientId, isTemplate, out client))
                    return Fail;

                var cashier = GetCashier(cashDeskId);
                if (cashier == null)
                {
                    _log.ToLog(this, "Sell", "Касса не определена");
                    return Fail;
                }
                var good = GetGood(cashier.CashDesk);
                if (good == null)
                {
                    _log.ToLog(this, "Sell", "На кассе не задан товар");
                    return Fail;
                }

                var dt = DateTimeExtensions.Now;
                var pc = PriceManager.Instance.InitPriceContext(good.StockCategory, null, null,
                                                                decimal.One, dt, dt, dt, client);
                // Money and bonus parts are summed into one fixed price; the decimal cast is
                // applied before dividing, so 15050 and 2500 give 150.50 + 25.00 = 175.50 rather
                // than integer-divided values.
                pc.FixedAmount = (decimal) amount/100 + (decimal) bonusAmount/100;
                var ge = cashier.AddCheckEntry(good, client.FindFirst<Card>(), pc, GoodsEntryEx.TypeGood.Good);

                // Bonus is counted on the client, then the bonus-to-pay is cleared; when part is
                // paid with bonus, the bonus-to-add is cleared too and that part is recorded on
                // the check entry.
                cashier.CountBonus(client);
                cashier.ClearBonusToPay();
                if (bonusAmount > 0)
                {
                    cashier.ClearBonusToAdd();
                    ge.BonusAmount = (decimal)bonusAmount / 100;
                }
                // Debt posts the check against the client and returns the stack whose master
                // transactions get the external id.
                var ts = cashier.Debt(client, null);
                UpdateExternalId(transId, ts);
                cashier.ClearCheck();
                // Reached only after the debit and the id update, so rejected or repeated calls do
                // not count.
                _sellCounter++;
                return OK;
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "Sell", ex);
                return Fail;
            }
        }

        /// <summary>
        /// выбор активного товара на кассе
        /// </summary>
        /// <param name="cashDesk"></param>
        /// <returns></returns>
        public CountGood GetGood(Belvinix.Core.Data.Model.ServicePoints.CashDesk cashDesk)
        {
            // Returns the first active CountGood among the desk's stocks, or null when there is
            // none or the query throws. The cast in Select cannot fail because Where keeps only
            // CountGood items.
            try
            {
                return cashDesk.AccountStocks.Where(a => a is CountGood && a.IsActive).Select(a => (CountGood)a).
                    FirstOrDefault();
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "GetGood", ex);
                return null;
            }
        }

        /// <summary>
        /// проведение возврата по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <param name="transId">код оригинальной транзакции</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId)
        {
            try
            {
                _log.ToLog(this, "Return",
                    "Оформление возврата карта: {0} шаблон: {1} касса: {2} сумма: {3}  Id: {4} тр-я {5} ",
                    card, isTemplate, cashDeskId, amount, clientId, transId);
                // Any master transaction already carrying this non-empty transId makes the call
                // return OK without posting a return.
                if (TransExcists(transId))
                    return OK;
                SuperAccount client;
                if (!GetCard(card, clientId, isTemplate, out client))
                    return Fail;

                var cashier = GetCashier(cashDeskId);
                if (cashier == null)
                    return Fail;
                var good = GetGood(cashier.CashDesk);
                if (good == null)
                    return Fail;
                // The client must hold a positive stock in the same category as the desk's good;
                // otherwise the return fails.
                var money = client.AccountStocks.Where(
                    a => a is CountGood && a.Amount > 0 && a.StockCategory.Id == good.StockCategory.Id).
                    FirstOrDefault();
                if (money == null)
                    return Fail;
                var ts = new TransactionStack();
                // The amount goes in as hundredths converted to decimal, e.g. 2550 becomes 25.50.
                ReturnStockOnCashdesk.Return(ts, client, cashier.CashDesk, money,
                                             (decimal)amount / 100, false, DateTimeExtensions.Now, false, null);
                TransactionController.ProvideTransaction(ts, false);
                UpdateExternalId(transId, ts);

                return OK;
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "Return", ex);
                return Fail;
            }
        }

        /// <summary>
        /// Runs one UPDATE per master transaction in the stack, setting its ExternalId to transId,
        /// including an empty one. A failure is only logged, so the caller still gets OK for a
        /// posting that may lack its external id.
        /// </summary>
        private void UpdateExternalId(string transId, TransactionStack ts)
        {
            try
            {
                using (var db = new DbManager())
                {
                    foreach (var m in ts.MasterTransactions)
                        db.GetTable<MasterTransaction>().Where(_ => _.Id == m.Id)
                            .Set(_ => _.ExternalId, transId).Update();
                }
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "UpdateExternalId", ex);
            }
        }
        
        /// <summary>
        /// получение количества карт по шаблону
        /// </summary>
        /// <param name="card">код карты</param>
        /// <param name="isTemplate">признак шаблона</param>
        /// <returns>количество</returns>
        public int GetCardCount(string card, bool isTemplate)
        {
            try
            {
                // Only the card code is passed to the count; isTemplate is used just in the log
                // line.
                var count = CardAccessor.CreateInstance().GetCardsCount(card);
                if (count > 0)
                    _log.ToLog(this, "GetCardCount", "\tCard count = {0}, (card = {1}, isTemplate={2})", count, card, isTemplate);
                return count;
            }
            catch (Exception ex)
            {
                _log.ToLog(this, "GetCardCount", ex);
                // Unlike the other public methods, this one passes the exception on to the caller
                // after logging it.
                throw ex;
            }
        }

        /// <summary>
        /// освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed before the dashboard stops, so no new ticks are scheduled
            // against a stopped service.
            _log.ToLog(this, "Dispose", "Освобождение ресурсов");
            if (_dashTimer != null)
                _dashTimer.Dispose();
            _dashTimer = null;
            if (_dashboard != null)
                _dashboard.Stop();
            _dashboard = null;
            _log.Dispose();
        }

        /// <summary>
        /// Looks up by clientId when it is non-zero, otherwise by card code and template flag,
        /// taking the card's owner. It returns true only for a client-type account that is not a
        /// discount card and holds a Money stock; on false, c may still hold the rejected account.
        /// </summary>
        private static bool GetCard(string card, int clientId, bool template, out SuperAccount c)
        {
            c = null;
            if (clientId != 0)
                c = SuperAccountAccessor.CreateInstance().SelectByKey(clientId);
            else
            {
                var cd = CardAccessor.CreateInstance().SelectByCode(card, template);
                if (cd != null)
                    c = cd.Owner;
            }
            return c != null && c.Type == SuperAccountType.Client && !c.DiscountCard && c.FindFirst<Money>() != null;
        }

        /// <summary>
        /// Builds a fresh Cashier on every call from the desk loaded by key, passing it in both
        /// desk positions with gate IN; nothing is cached between calls.
        /// </summary>
        private static Cashier GetCashier(int cashDeskId)
        {
            var cashDesk = CashDeskAccessor.CreateInstance().SelectByKey(cashDeskId);
            return new Cashier(cashDesk, cashDesk, null,ServicePointGate.IN, null);
        }

        /// <summary>
        /// A null or empty id never matches, so calls without a transId are never deduplicated; a
        /// match is logged with its id and time.
        /// </summary>
        private bool TransExcists(string trans)
        {
            if (string.IsNullOrEmpty(trans))
                return false;
            using (var db = new DbManager())
            {
                var tr = db.GetTable<MasterTransaction>().Where(_ => _.ExternalId == trans).FirstOrDefault();
                var excists = tr != null;
                if (excists)
                    _log.ToLog(this, "TransExcists", "Транзакция с кодом {0} уже существует, Id = {1}, время = {2}", trans, tr.Id, tr.TransTime);
                return excists;
            }
        }
        #region Implementation of IAXFarCards

        /// <summary>
        /// Older interface entry point: it forwards an empty transId, so repeated calls each post a
        /// sale.
        /// </summary>
        public int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount)
        {
            return Sell(card, clientId, isTemplate, cashDeskId, amount, string.Empty);
        }

        /// <summary>
        /// Same as the Sell overload above: an empty transId means no duplicate check for returns.
        /// </summary>
        public int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount)
        {
            return Return(card, clientId, isTemplate, cashDeskId, amount, string.Empty);
        }

        #endregion
    }
}
