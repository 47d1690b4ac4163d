/*
 * Sells and returns goods for a client at a service point: season passes, count tickets, deposit
 * money, bonuses, cards, paid-zone exits, resources, bookings and insurance. Each public operation
 * checks its arguments and, where a price is needed, builds a price context and stack through the
 * shared PriceManager. It then runs the sale inside ExecAndCommitTransactionStack. That method
 * gets a fresh TransactionStack tagged with Place, lets the activity classes fill it, and commits
 * it only if the operation returns. Any failure surfaces as a ControllerException. Instance
 * settings (AutoSellMoney, MoneyNotEnough, UseDiscount, UseBonus, BonusAutoPay, Place) are read on
 * every call, so changing them between calls changes later sales.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite.Cashdesk.Internals;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Properties;
using Belvinix.Core.Seller;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Holds per-instance sale settings and a lazily cached currency and calendar, so one instance
    /// is meant to serve repeated sales; the virtual members let subclasses replace the top-up,
    /// commit and account-reload steps.
    /// </summary>
    public class SellActionsControllerBase
    {
        /// <summary>
        /// Message for a missing client, shared by the argument checks of most sale methods.
        /// </summary>
        private static readonly string ClientNotSet = Resources.MSG_CLientNotSet;

        private static readonly string LocalServicepointNotSet = Resources.MSG_LocalSpNotSet;

        /// <summary>
        /// Single PriceManager instance, used by the pass, ticket and insurance prices; other
        /// methods call PriceManager.Instance directly.
        /// </summary>
        private readonly PriceManager _priceManager = PriceManager.Instance;

        /// <summary>
        /// Extra text appended to the "no money" and "no bonus" service point errors.
        /// </summary>
        private static readonly string MsgCashierSpConfigReqest = Resources.MSG_CashierSpConfigRequest;

        /// <summary>
        /// When true, ValidateMoney deposits the price into the client's money account before a
        /// sale; defaults to true.
        /// </summary>
        public bool AutoSellMoney = true;

        /// <summary>
        /// Filled on the first GetPriceContext call and reused afterwards; a missing currency
        /// throws at that point, not at construction.
        /// </summary>
        private Belvinix.Core.Data.Model.MoneyStocks.Currency _currency;

        private Belvinix.Core.Data.Model.ScheduleObjects.Calendar _calendar;
        
        /// <summary>
        /// Shortfall policy passed to pass sales and to the insurance PayData; other paths pass
        /// Block or Propagate explicitly instead.
        /// </summary>
        public MoneyNotEnoughPolitics MoneyNotEnough;
        
        /// <summary>
        /// Only SellAbonement reads this flag.
        /// </summary>
        public bool UseDiscount;
        
        /// <summary>
        /// Использовать бонусы
        /// </summary>
        public bool UseBonus;
        
        /// <summary>
        /// Разрешить автоматическую оплату бонусами
        /// </summary>
        public bool BonusAutoPay;

        /// <summary>
        /// Copied into every TransactionStack by GetTransactionStack and passed to bonus, money,
        /// zone and insurance activities.
        /// </summary>
        public Geography Place;

        /// <summary>
        /// Set by SellAbonement and SellTicket to the tariff amount before any discount or bonus,
        /// so callers can read the last price after the call.
        /// </summary>
        internal decimal LastSellPrice;

        /// <summary>
        /// Builds a context with quantity 1 and the same moment for all three dates, so the price
        /// depends only on the category, client, day type and time. fixedPrice, when given,
        /// overrides the computed amount through FixedAmount.
        /// </summary>
        private PriceContext GetPriceContext(Category stock, DateTime now, SuperAccount client, PriceManager priceManager, decimal? fixedPrice = null)
        {
            // Both lookups throw ControllerException when the helper has no currency or calendar,
            // so pricing cannot proceed without them.
            _currency = _currency ?? GetCurrencyHelper();
            _calendar = _calendar ?? GetCalendarHelper();
            try
            {
                var priceContext = priceManager.InitPriceContext(stock, _currency, _calendar.GetDayType(now), 1, now,
                                                                  now, now,
                                                                  client, false);
                if (fixedPrice.HasValue)
                    priceContext.FixedAmount = fixedPrice.Value;
                return priceContext;

            }
            catch (PriceManagerException e)
            {
                // PriceManager failures are rethrown as ControllerException, keeping the original
                // as the inner exception.
                throw new ControllerException(e.Message, e);
            }
            
        }

        /// <summary>
        /// Commits the filled stack; ExecAndCommitTransactionStack calls this only after the
        /// operation succeeded.
        /// </summary>
        protected virtual void CommitTransactionStack(TransactionStack ts)
        {
            TransactionController.ProvideTransaction(ts, false);
        }

        /// <summary>
        /// With AutoSellMoney on, the client first receives the amount p on deposit so the
        /// following sale can be paid from it. SellMoney commits its own transaction stack,
        /// separate from the caller's.
        /// </summary>
        protected virtual void ValidateMoney(decimal p, ServicePoint cd, SuperAccount sa)
        {
            if (AutoSellMoney)
                SellMoney(p, cd, sa);
        }

        /// <summary>
        /// Sells a season pass whose length is abonementAmount minutes. Steps: price it, apply an
        /// optional client discount, decide bonus pay or bonus accrual, top up deposit, then run
        /// SellAbonementForDeposit in one transaction. Returns the created pass.
        /// </summary>
        public virtual Abonement SellAbonement(AbonementType ab, List<TimingSchedule> schedules, decimal abonementAmount,
                                       ServicePoint cd, SuperAccount client, DateTime operationTime, bool isOffline = false, DateTime? sellTime = null,
                                       decimal? fixedPrice = null)
        {
            if (ab == null)
                throw new ControllerException(Resources.SellActionsControllerBase_AbonementTypeNotSet);

            if (client == null)
                throw new ControllerException(ClientNotSet);

            if (cd == null)
                throw new ControllerException(LocalServicepointNotSet);

            // sellTime, when given, is the pricing moment; operationTime is still the time
            // recorded for the operation.
            var priceContext = GetPriceContext(ab, sellTime ?? operationTime, client, _priceManager, fixedPrice);

            priceContext.From = priceContext.Time;
            // The amount is cast to whole minutes, so 90.7 gives a 90-minute span; From + 90
            // minutes is what the tariff prices.
            priceContext.To = priceContext.From +  new TimeSpan(0,(int)abonementAmount,0);
            // Throws ControllerException if the tariff denies the sale, before any account is
            // touched.
            var ps = GetPriceStack(priceContext, _priceManager);

            var abonementCost = LastSellPrice = ps.Amount;
            
            decimal bonusAmountToPay;
            decimal bonusAmountToAdd;

            // The client is reloaded only after pricing, so the price context holds the passed-in
            // client object while the sale uses the reloaded one.
            client = GetOperatableSuperAccount(client);

            var price = abonementCost;

            // The service point's stock for this pass type; the sale draws from it.
            var servicePointTypeStock = cd.FindAccountStockWithPrimaryProperty<AbonementTypeStock>(ab);
            var overdraft = ps.Overdraft;
            var moneyNotEnoughPolitic = MoneyNotEnough;

            Discount clientDiscount = null;
            var resultDiscountSource = DiscountSource.NotUsingDiscount;
            var discountAmount = 0m;
            // A discount applies only if the client holds one and the service point also carries a
            // stock of that discount type; otherwise clientDiscount stays set but discountAmount
            // stays 0 and the source stays NotUsingDiscount.
            if (UseDiscount)
            {
                try
                {
                    clientDiscount = client.FindFirst<Discount>();
                    if (clientDiscount != null && cd.FindAccountStockWithPrimaryProperty<Discount>(clientDiscount.DiscountType) != null)
                    {
                        var discountType = clientDiscount.DiscountType;
                        PriceContext pc;
                        // The stack is cloned so the discount calculation cannot alter ps, whose
                        // Amount is still used as the pass cost below.
                        var priceStackWithDiscount = _priceManager.CalculateDiscount(ps.Clone() as PriceStack, priceContext, discountType, out pc);
                        
                        if (priceStackWithDiscount.Allow)
                        {
                            // discountAmount takes the Amount of the discounted stack as returned
                            // by CalculateDiscount.
                            discountAmount = priceStackWithDiscount.Amount;
                            resultDiscountSource = DiscountSource.UsedServicePointTypeDiscount;
                        }
                        else
                        {
                            // отключить скидку если скидка запрешает продажу абонемента                        
                            clientDiscount = null;
                        }
                    }
                }
                catch (PriceManagerException) 
                {
                    // A pricing error during the discount does not stop the sale; it just proceeds
                    // without a discount.
                    clientDiscount = null;
                }
            }
            bool canAddBonus = false;
            bool canPayBonus = false;
            bonusAmountToPay = 0;
            bonusAmountToAdd = 0;
            // Bonus pay and bonus accrual exclude each other: accrual is allowed only when no
            // bonus payment is made. Paying with bonuses also needs BonusAutoPay on.
            if (UseBonus)
            {
                // The bonus base is the cost after discount, e.g. 100 - 20 = 80.
                var bonusController = new BonusControllerExplicit(priceContext, client, cd, abonementCost - discountAmount, 0, 0);
                bonusController.Determine();
                canPayBonus = BonusAutoPay && bonusController.IsCanPayByBonuses;
                bonusAmountToPay = canPayBonus ? bonusController.BonusAmount : 0;
                canAddBonus = bonusController.IsCanAddBonuses && !canPayBonus;
                bonusAmountToAdd = canAddBonus ? bonusController.BonusAmountToAdd : 0;
            }

            return ExecAndCommitTransactionStack(
                ts =>
                    {
                        // The amount to pay is the price less the discount and the bonus
                        // payment. With a price of 100, a discountAmount of 20 and 30 paid by
                        // bonuses, this gives 50.
                        var resultPay = price - discountAmount - bonusAmountToPay;
                        // Runs inside the transaction lambda, so a failed top-up aborts the pass
                        // sale before SellAbonementForDeposit runs.
                        ValidateMoney(resultPay, cd, client);

                        // The sale amount passed on is resultPay + discountAmount, the price
                        // without the bonus part; with the numbers above, 50 + 20 = 70.
                        var result = SellAbonementForDeposit.Sell(ref ts, operationTime, cd, client, servicePointTypeStock,
                                                     abonementCost, sellTime, abonementAmount, schedules, client.Money,
                                                     resultPay + discountAmount, overdraft,
                                                     moneyNotEnoughPolitic, resultDiscountSource, null, clientDiscount,
                                                     discountAmount, cd.FindBonus(), client, bonusAmountToPay, bonusAmountToAdd,
                                                     canPayBonus,
                                                     canAddBonus, isOffline, null, null);

                        return result.Created;
                    });
        }

        /// <summary>
        /// Sells a count ticket at the tariff price with no discount or bonus. The top-up happens
        /// before the ticket transaction and is committed on its own.
        /// </summary>
        public virtual CountTicket SellTicket(CountTicketType ticket, List<TimingSchedule> schedules, 
            ServicePoint cd, SuperAccount client, DateTime operationTime , DateTime? sellTime, decimal? fixedPrice = null)
        {
            if (client == null)
                throw new ControllerException(ClientNotSet);

            if (cd == null)
                throw new ControllerException(LocalServicepointNotSet);

            if (ticket == null)
                throw new ControllerException(Resources.SellActionsControllerBase_TicketTypeNotSet);

            // As with passes, sellTime overrides operationTime for pricing only.
            var priceContext = GetPriceContext(ticket, sellTime ?? operationTime, client, _priceManager, fixedPrice);
            var ps = GetPriceStack(priceContext, _priceManager);
            LastSellPrice = ps.Amount;
            // Uses the client as passed in, before reloading; if the ticket sale later fails, this
            // deposit stays committed.
            ValidateMoney(ps.Amount, cd, client);

            client = GetOperatableSuperAccount(client);

            return ExecAndCommitTransactionStack(
                ts =>
                    {
                        // Looked up inside the transaction; a missing stock is left for
                        // SellTicketForDeposit to handle.
                        var ticketTypeStock = cd.FindAccountStockWithPrimaryProperty<CountTicketTypeStock>(ticket);
                        var result = SellTicketForDeposit.Sell(ref ts, operationTime, cd, client, ticketTypeStock, ps.Amount,
                                                               sellTime, schedules, client.Money,
                                                               ps.Amount, DiscountSource.NotUsingDiscount, null, null, 0,
                                                               cd.FindBonus(), client, 0, 0, false, false, false);

                        return result.Created;
                    });
        }

        /// <summary>
        /// Each operation gets a new stack, so stacks are never shared between calls.
        /// </summary>
        protected virtual TransactionStack GetTransactionStack()
        {
            return new TransactionStack { CurrentPlace = Place };
        }

        /// <summary>
        /// Deposits amount into the client's money account from the service point's money. Only the
        /// client and service point are checked, not the client's own money stock.
        /// </summary>
        public virtual void SellMoney(decimal amount, ServicePoint cd, SuperAccount sa)
        {
            AssertMoney(cd, sa, false);

            // Подгружает безналичные счета
            sa = GetOperatableSuperAccount(sa);

            ExecAndCommitTransactionStack(ts =>
            {
                // BlockSellOnDeposit is the rights check applied to this deposit operation.
                AddToDeposit.Add(ts, cd, sa, cd.Money, amount, CheckRightParam.BlockSellOnDeposit, DateTimeExtensions.Now);
                return 0;
            });
        }

        /// <summary>
        /// Fetches the stored state of the account by selecting it again through its data accessor;
        /// the returned object replaces the caller's reference.
        /// </summary>
        protected virtual SuperAccount GetOperatableSuperAccount(SuperAccount sa)
        {
            sa = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().Select(sa);
            return sa;
        }

        /// <summary>
        /// A non-negative amount is credited as bonuses with no money moved. A negative amount
        /// returns its absolute value, so -50 returns 50 bonuses. Zero goes through the credit
        /// branch.
        /// </summary>
        public virtual void SellBonus(decimal amount, ServicePoint cd, SuperAccount sa)
        {
            AssertMoney(cd, sa, false);
            // Needs a bonus stock on the service point; the message falls back to a placeholder
            // when the point has no name.
            if (cd.Bonus == null)
            {
                throw new ControllerException(string.Format(Resources.SellActionsControllerBase_NoBonusOnServicePoint_Format,
                                                                string.IsNullOrEmpty(cd.Name)
                                                                    ? Resources.SellActionsControllerBase_NoName
                                                                    : cd.Name, MsgCashierSpConfigReqest));
            }

            sa = GetOperatableSuperAccount(sa);
            if (amount >= 0)
            {
                ExecAndCommitTransactionStack<decimal>(ts =>
                    {
                        // Money amount is 0 and the bonus amount is passed separately, so only
                        // bonuses change.
                        AddToDeposit.Add(ts, cd, sa, cd.Money, 0, CheckRightParam.BlockSellOnDeposit,
                                         DateTimeExtensions.Now, true, cd.FindBonus(), amount, null);
                        return amount;
                    });
                return;
            }

            ExecAndCommitTransactionStack<decimal>(ts =>
                {
                    ReturnBonusActivity.Return(ts, DateTimeExtensions.Now, cd, sa, cd.FindBonus(), sa.FindBonus(),
                                               Math.Abs(amount), false, Place);
                    return amount;
                });
        }

        /// <summary>
        /// Issues a card to the client, saving the card first and then recording either a sale or a
        /// give-out depending on the card media type's sell action.
        /// </summary>
        public virtual void GiveCard(Card card, ServicePoint cd, SuperAccount clientSa)
        {
            AssertCardParamsHelper(card, cd, clientSa);

            // A card whose owner has no stored id is taken to belong to the service point's
            // account.
            var cardOwner = card.Owner.Id > 0 ? card.Owner : cd.SuperAccount;
            if (cardOwner == null)
            {
                throw new ControllerException(Resources.CardOrganisationNotSet);
            }
            // A stored card can be handed out only while an organization owns it; a card already
            // held by a person is refused.
            if (card.Id > 0 && !card.Owner.IsOrganization)
            {
                throw new ControllerException(Resources.CardIsGivenToAnotherClient);
            }

            card.Owner = cardOwner;

            // A stored card (Id > 0) is updated; a new one is inserted. This happens outside the
            // transaction stack, so it is not rolled back if the later activity fails.
            if (card.Id > 0)
            {
                StockDataAccess<Card, CardAccessor>.CreateInstance().Update(card);
            } else
            {
                StockDataAccess<Card, CardAccessor>.CreateInstance().Insert(card);
            }

            // A client without a money stock first goes through a zero-amount deposit, before the
            // card activities read clientSa.FindMoney().
            if (clientSa.FindFirst<Money>() == null)
                SellMoney(0, cd, clientSa);

            // Sell charges the card through SellCardActivity with both money accounts; any other
            // action is a plain give-out through GiveOutCardActivity.
            if (card.MediaType.SellAction == CardSellAction.Sell)
            {
                ExecAndCommitTransactionStack(ts =>
                    {
                        SellCardActivity.Sell(ts, cd, cd.SuperAccount, clientSa, card, clientSa.FindMoney(), cd.FindMoney(), 0,
                                              DateTimeExtensions.Now);
                        return 0;
                    });
                return;
            }
            ExecAndCommitTransactionStack(ts =>
                {
                    GiveOutCardActivity.GiveOut(ts, cd, cd.SuperAccount, clientSa, card, cd.FindMoney(), 0,
                                                DateTimeExtensions.Now);
                    return 0;
                });
        }

        /// <summary>
        /// Takes a card back from the client into the service point's account in one transaction.
        /// </summary>
        public virtual void GetCard(Card card, ServicePoint cd, SuperAccount client)
        {
            AssertCardParamsHelper(card, cd, client);

            ExecAndCommitTransactionStack(ts =>
                {
                    ReturnCardActivity.Return(ts, cd, client, cd.SuperAccount, card, cd.FindMoney(), client.FindMoney(), DateTimeExtensions.Now);
                    return 0;
                });
        }

        /// <summary>
        /// Pays amount out of the client's deposit to the cash desk; the client must own a money
        /// stock, and a shortfall is blocked.
        /// </summary>
        public virtual void ReturnMoney(decimal amount, ServicePoint cd, SuperAccount sa)
        {
            Money money = AssertMoney(cd, sa, true);

            ExecAndCommitTransactionStack(ts =>
                {
                    ReturnDepositToCashInternal.Return(ts, sa, cd, money, amount, MoneyNotEnoughPolitics.Block,
                                                       DateTimeExtensions.Now, false, Place);
                    return 0;
                });
        }

        /// <summary>
        /// Checks the client and service point and that the point has money. The client's money is
        /// only checked, and only returned, when assertClientMoney is true; otherwise the result is
        /// null.
        /// </summary>
        static private Money AssertMoney(ServicePoint sp, SuperAccount sa, bool assertClientMoney)
        {
            if (sa == null)
                throw new ControllerException(ClientNotSet);

            if (sp == null)
                throw new ControllerException(LocalServicepointNotSet);

            if (sp.FindFirst<Money>() == null)
                throw new ControllerException(string.Format(Resources.SellActionsControllerBase_NoMoneyOnServicePoint_Format,
                                                                String.IsNullOrEmpty(sp.Name)
                                                                    ? Resources.SellActionsControllerBase_NoName
                                                                    : sp.Name, MsgCashierSpConfigReqest));
            Money money = null;
            if (assertClientMoney)
            {
                money = sa.FindFirst<Money>();
                if (money == null)
                {
                    throw new ControllerException(Resources.NoMoneyOnClient);
                }
            }
            return money;
        }

        /// <summary>
        /// Convenience overload: exits the zone with an empty decision and a zero amount.
        /// </summary>
        public void DoZoneExit(SuperAccount client, PaidZone zone, ServicePoint cd, DateTime now, decimal attendantAmount)
        {
            var decideResult = new PaidZoneDecideResult();
            decideResult.AbonementSubstracts = new Dictionary<Abonement, decimal>();

            DoZoneExit(client, zone, cd, decideResult, 0, now, attendantAmount);
        }

        /// <summary>
        /// Fills result with a price stack for amount and a price context with no currency or day
        /// type, quantity 0 and FixedAmount 0, replacing any stack and context the caller put
        /// there. It then records the exit through SellPaidZoneExit with a blocked shortfall
        /// policy.
        /// </summary>
        public virtual void DoZoneExit(SuperAccount client, PaidZone zone, ServicePoint cd, PaidZoneDecideResult result, decimal amount, DateTime now, decimal attendantAmount)
        {
            result.PriceStack = PriceStack.CreateInstance(true, amount);
            result.PriceContext = PriceManager.Instance.InitPriceContext(zone,
                                                                         null,
                                                                         null,
                                                                         0,
                                                                         now,
                                                                         now,
                                                                         now,
                                                                         client,
                                                                         true);
            result.PriceContext.FixedAmount = 0;

            ExecAndCommitTransactionStack(ts =>
            {
                SellPaidZoneExit.Sell(ref ts, cd, client, zone, result, null
                , false, 0, 0, MoneyNotEnoughPolitics.Block
                , 0, now, false, Place, attendantAmount);
                return 0;
            });
        }

        /// <summary>
        /// Returns the stock with sum 0 and without paying out to cash.
        /// </summary>
        public void Return(SuperAccount sa,  ServicePoint sp, AccountStock stock)
        {
            Return(sa, sp, stock, 0, false);
        }

        /// <summary>
        /// Booking stocks go through BookingTransferController using the booking's own place; every
        /// other stock goes through ReturnStockOnCashdesk with sum and toCash. Both paths share one
        /// operation time taken before either runs.
        /// </summary>
        public virtual void Return(SuperAccount sa, ServicePoint sp, AccountStock stock, decimal sum, bool toCash)
        {
            // Requires the client to own money even though the returned value is not used here.
            AssertMoney(sp, sa, true);

            var booking = stock as BookingAccountStock;
            var operationTime = DateTimeExtensions.Now;
            if (booking != null)
            {
                var ctl = new BookingTransferController();
                ExecAndCommitTransactionStack(ts =>
                    {
                        ctl.ReturnBooking(ts, sp, sa, booking, operationTime, booking.ActivityBookingInfo.Place, toCash);
                        return 0;
                    });
                return;
            }

            ExecAndCommitTransactionStack(ts =>
                {
                    ReturnStockOnCashdesk.Return(ts, sa, sp, stock, sum, toCash, operationTime, false, null);
                    return 0;
                });
        }

        /// <summary>
        /// Central wrapper: stack creation, the operation and the commit all run in one try. If the
        /// operation throws, nothing is committed. Every exception, including a
        /// ControllerException, is wrapped in a new ControllerException with the same message.
        /// </summary>
        protected T ExecAndCommitTransactionStack<T>(Func<TransactionStack, T> operation)
        {
            try
            {
                var ts = GetTransactionStack();
                var t = operation(ts);
                CommitTransactionStack(ts);
                return t;
            }
            catch (Exception exc)
            {
                throw new ControllerException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Brings the client's money balance to zero and returns the account with the change
        /// applied. A balance of 120 is paid out and gives -120; a balance of -30 is topped up by
        /// 30 and gives 30. A missing or zero balance gives 0 with no operation.
        /// </summary>
        public virtual KeyValuePair<SuperAccount, decimal> ZeroAccount(SuperAccount sa, ServicePoint sp)
        {
            var money = sa.FindFirst<Money>();
            if (money == null || money.Amount == 0)
                return new KeyValuePair<SuperAccount, decimal>(sa, 0);

            var amount = money.Amount;
            if (amount > 0)
                ReturnMoney(amount, sp, sa);
            else
                SellMoney(Math.Abs(amount), sp, sa);

            return new KeyValuePair<SuperAccount, decimal>(sa, -amount);
        }

        //ResourceStockBase - магия активности, должна быть именно эта.
        public virtual BookingSpan SellResource(SuperAccount sa, ServicePoint sp, ResourceStockBase stock
            , PriceContext pc, PriceStack stack, DateTime from, DateTime? to, DateTime? paidTo, BookingSpan span)
        {
            // The client's first discount, if any, is passed on with a flag saying whether one
            // exists.
            var discount = sa.FindFirst<Discount>();
            
            return ExecAndCommitTransactionStack(ts =>
                    {
                        // Charges stack.Amount, already calculated by the caller, and returns the
                        // activity's result as the booking span.
                        var resultPrice = SellResourceActivity.Sell(ts, sp, sa, stock, stack.Amount, discount,
                                              discount != null, 0,
                                              SkiObjectsHelper.Bonus, true, false, 0, 0
                                              , from, to, paidTo
                                              , pc, span, DateTimeExtensions.Now, BookingMode.ForPlanning);
                        return resultPrice;
                    }
                );
        }

        /// <summary>
        /// Prices the returned amount through a context built inside the transaction, then hands
        /// context and stack to ReturnResourceActivity.
        /// </summary>
        public virtual void ReturnResource(SuperAccount client, ServicePoint sp, ResourceStockBase returnTo, decimal amount
            , BookingSpan span, DateTime? closeTime)
        {
            ExecAndCommitTransactionStack(ts =>
            {
                DateTime now = DateTimeExtensions.Now;
                // Without a span all three dates are now; with one, From is used for start and
                // third date, and a missing To falls back to now.
                var pc = PriceManager.Instance.InitPriceContext(returnTo.StockCategory, SkiObjectsHelper.Currency, null, 1
                        , span == null ? now : span.From, span == null ? now : (span.To ?? now), span == null ? now : span.From, client, true);
                pc.FixedAmount = amount;
                // Calls Calculate directly, so the Allow check and exception mapping of
                // GetPriceStack are not applied here.
                var ps = PriceManager.Instance.Calculate(pc);
                
                ReturnResourceActivity.ReturnResource(sp, client, returnTo, SkiObjectsHelper.Currency, now, span, closeTime, ts, pc, ps);
                return 0;
            }                
            );
        }



        /// <summary>
        /// Argument checks shared by card issue and return, tested in order card, client, service
        /// point.
        /// </summary>
        private static void AssertCardParamsHelper(Card card, ServicePoint cd, SuperAccount client)
        {
            if (card == null)
                throw new ControllerException(Resources.UnknownCard);

            if (client == null)
                throw new ControllerException(ClientNotSet);

            if (cd == null)
                throw new ControllerException(LocalServicepointNotSet);
        }

        private static Calendar GetCalendarHelper()
        {
            var c = SkiObjectsHelper.Calendar;
            if (c == null)
                throw new ControllerException(Resources.EntetTheCalendar);
            return c;
        }

        private static Currency GetCurrencyHelper()
        {
            var c = SkiObjectsHelper.Currency;
            if (c == null)
                throw new ControllerException(Resources.EnterTheCurrency);
            return c;
        }

        /// <summary>
        /// Converts a denied tariff into ControllerException. A PriceManagerException is rethrown
        /// with its message only, without the inner exception.
        /// </summary>
        static public PriceStack GetPriceStack(PriceContext context, PriceManager priceManager)
        {
            try
            {
                var ps = priceManager.Calculate(context);

                if (!ps.Allow)
                    throw new ControllerException(Resources.DenaidByTariff);

                return ps;
            }
            catch (PriceManagerException e)
            {
                throw new ControllerException(e.Message);
            }
        }

        /// <summary>
        /// All bookings share one transaction stack and one commit; an exception on any booking
        /// stops the loop and nothing is committed.
        /// </summary>
        public virtual void SellBooking(List<ActivityBookingInfoResult> abiList, CashDesk cashDesk, SuperAccount client, 
                                                DateTime operationTime)
        {
            ExecAndCommitTransactionStack<int>(
                ts =>
                    {
                        abiList.ForEach(booking => SellBookingInternal(ts, booking, cashDesk, client, operationTime));
                        return 0;
                    });
        }

        public virtual void SellBooking(ActivityBookingInfoResult abiResult, CashDesk cashDesk, SuperAccount client,
                                        DateTime operationTime)
        {
            ExecAndCommitTransactionStack<int>(
                ts =>
                    {
                        SellBookingInternal(ts, abiResult, cashDesk, client, operationTime);
                        return 0;
                    });
        }

        /// <summary>
        /// Sells one booking result: deposits its price, finds the good, optionally sells a pass
        /// for the resale price, then lets BookingTransferController decide between resale and
        /// plain sale.
        /// </summary>
        private void SellBookingInternal(TransactionStack ts, ActivityBookingInfoResult abiResult, CashDesk cashDesk, SuperAccount client, DateTime operationTime)
        {
            var priceContext2 = abiResult.PriceContext2;
            var priceStack2 = abiResult.PriceStack2;
            var abi = abiResult.ActivityBookingInfo.First();
            
            // Deposits the resale price when PriceStack2 exists, otherwise the base price.
            AddToDeposit.Add(ts, cashDesk, client, cashDesk.Money, 
                                    abiResult.PriceStack2 != null ? abiResult.PriceStack2.Amount : abiResult.PriceStack.Amount,
                                    CheckRightParam.BlockSellOnDeposit, operationTime);

            Category resultGoodReal;
            AccountStock resultGoodForAdditional;
            bool paySuccessful;

            // Without a resale stack the good comes from the booked activity and only count-type
            // stocks match; with one it comes from PriceContext2's good.
            if (priceStack2 == null)
            {
                resultGoodReal = StockDataAccess<Category, CategoryAccessor>.CreateInstance().SelectByKey(abi.ActivitySchedule.Activity.Good.Id);
                resultGoodForAdditional = cashDesk.FindAccountStockWithPrimaryProperty<AccountStock>(resultGoodReal,
                    (AccountStock a) => a.StockType.IsCount());
            }
            else
            {
                resultGoodReal = StockDataAccess<Category, CategoryAccessor>.CreateInstance().SelectByKey(priceContext2.Good.Id);
                resultGoodForAdditional = cashDesk.FindAccountStockWithPrimaryProperty<AccountStock>(resultGoodReal);
            }

            AccountStock acc = client.Money;
            // When the matching stock is a pass type, a pass of the type's default length is sold
            // at the resale price, and that pass, not the money account, becomes the account
            // passed to DecideBookingSell.
            if (resultGoodForAdditional is AbonementTypeStock)
            {
                acc = SellAbonementForDeposit.Sell(ref ts, operationTime, cashDesk, client, resultGoodForAdditional as AbonementTypeStock,
                                                        priceStack2.Amount, operationTime,
                                                        (resultGoodForAdditional as AbonementTypeStock).AbonementType.
                                                            DefaultAmountInMinutes,
                                                        null, client.Money, priceStack2.Amount, priceStack2.Overdraft,
                                                        MoneyNotEnoughPolitics.Propagate, DiscountSource.NotUsingDiscount,
                                                        null, null, 0, null, client, 0, 0, false, false, false,
                                                        null, null).Created;
            }
            
            //если была перепродажа - делаем перепродажу. Если была купля-продажа - делаем только продажу
            BookingTransferController.DecideBookingSell(ref ts,
                                                        cashDesk, client, operationTime, abiResult, false,
                                                        priceStack2 != null ? 0 : abiResult.PriceStack.Amount, acc,
                                                        out paySuccessful, null);
            
        }

        /// <summary>
        /// Sells insurance inside one transaction: price, top-up, parameter resolution and stack
        /// building all happen there. A failed top-up or build therefore prevents the commit,
        /// although the top-up itself is committed through its own stack.
        /// </summary>
        public virtual void SellInsurance(InsuranceCategory insuranceCategory,CashDesk cashDesk, SuperAccount client, DateTime now)
        {
            ExecAndCommitTransactionStack(ts =>
            {
                var pc = GetPriceContext(insuranceCategory, now, client, _priceManager);
                var priceStack = GetPriceStack(pc, _priceManager);

                ValidateMoney(priceStack.Amount, cashDesk, client);

                // The parameter carries the service point's insurance stock for this category and
                // a PayData from the client's money with the price, MoneyNotEnough and the stack
                // overdraft.
                var parameter = Seller.ParameterResolvers.ConstantParameterResolver.Resolve
                    (cashDesk.FindFirst<Data.Model.Insurance.Insurance>(insuranceCategory), cashDesk, client, now, new PayData(client.Money, priceStack.Amount, MoneyNotEnough, priceStack.Overdraft),
                     false, Place, priceStack.Amount, null, client, now, null);
                // The default builder for the Insurance stock name adds the sale steps to ts,
                // which ExecAndCommitTransactionStack then commits.
                TransactionStackBuilder.Default.Get(StockName.Insurance).Build
                    (ts, parameter);

                return 0;
            });
        }
    }
}
