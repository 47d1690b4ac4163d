/*
 * Works out, for each line of the current check, whether bonuses can be earned or spent on it and
 * how much. The check-wide totals are kept in SummaBonusToAdd and SummaBonusToPay. The clear
 * methods zero both the lines and the totals, and CountBonus(SuperAccount) calls them first, so
 * each recount starts from zero. ExchangeCard runs a card swap in one TransactionStack: ReturnCard
 * prices the old card and returns it into a return check, then Issue registers the new card and
 * sells or hands it out into a sell check. AddLinkedStock then adds any service linked to the new
 * card's media type. The AddCheckEntry overloads build a GoodsEntryEx from a stock or from return
 * info, or take a ready one, and all of them end in AddCheckEntryInternal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.PlaceBooking;


namespace Belvinix.Core.SkiKassir
{

    public partial class Cashier
    {
        #region Сумма начисления и списания бонусов за операции в чеке
        /// <summary>
        /// Сумма начисления бонусов за операции в чеке
        /// </summary>
        public decimal SummaBonusToAdd { get; private set; }

        /// <summary>
        /// Сумма списания бонусов за операции в чеке
        /// </summary>
        public decimal SummaBonusToPay { get; private set; }

        /// <summary>
        ///Сбросить все установленные возможности начисления бонусов в чеке 
        /// </summary>
        public void ClearBonusToAdd()
        {
            // Resets every line's accrual flag and amount, then the total, so a later pass starts
            // clean; the line-level BonusAmount used for payment is left as it is.
            Check.ForEach(item =>
            {
                item.CanAddBonus = false;
                item.BonusAmountToAdd = 0;
            });
            SummaBonusToAdd = 0;
        }

        /// <summary>
        /// Сбросить все установленные возможности списания бонусов в чеке 
        /// </summary>
        public void ClearBonusToPay()
        {
            // Mirror of ClearBonusToAdd for the payment side; the accrual values on the lines are
            // kept.
            Check.ForEach(item =>
            {
                item.CanPayBonus = false;
                item.BonusAmount = 0;
            });
            SummaBonusToPay = 0;
        }

        /// <summary>
        /// Распределяет указанную сумму бонусов по операциям, которые могут быть оплачены бонусами
        /// </summary>
        /// <param name="sumBonus">Сумма бонуссов</param>
        public void BonusRaspred(decimal sumBonus)
        {
            // Walks the check in order and caps each payable line at whatever is still
            // undistributed. Example: sumBonus 100 and lines with BonusAmount 70 and 50 give 70
            // for the first line (30 left) and 30 for the second. Lines that carry booking info
            // are skipped and keep their values, and lines that cannot be paid with bonuses get 0.
            decimal bonusNoRaspred = sumBonus;
            foreach (GoodsEntryEx item in Check)
            {
                if (item.ActivityBookingInfo == null)
                {
                    item.BonusAmount = item.CanPayBonus ? Math.Min(item.BonusAmount, bonusNoRaspred) : 0;
                    bonusNoRaspred -= item.BonusAmount;
                }
            }
            // The total is set to the requested sum itself, not to what was actually spread over
            // the lines, so the two differ when the line caps add up to less.
            SummaBonusToPay = sumBonus;
        }

        /// <summary>
        /// Подсчет бонуссов для операций в чеке
        /// </summary>
        /// <returns>Сумма</returns>
        public decimal CountBonus()
        {
            // Accrual-only count that takes the client from each line, unlike the overload, which
            // uses one SuperAccount and also fills payment data; payment fields and the stored
            // totals are not touched here.
            decimal sum = 0;

            foreach (GoodsEntryEx entry in Check)
            {
                // Code-type stock lines are skipped entirely, and money lines count only when they
                // are a booking, selling or media line.
                if (entry.Good.StockType == StockName.CodeType)
                    continue;
                if (entry.Good.StockType == StockName.Money &&
                    entry.Typegood != GoodsEntryEx.TypeGood.Booking &&
                    entry.Typegood != GoodsEntryEx.TypeGood.Selling &&
                    entry.Typegood != GoodsEntryEx.TypeGood.Media)
                    continue;
                BonusController bonus2;
                if (entry.Typegood == GoodsEntryEx.TypeGood.Booking || entry.Typegood == GoodsEntryEx.TypeGood.BookingOffsite)
                {
                    // Both branches build the controller with the same arguments: the line's price
                    // context, client, cash desk and price, zero for the next two amounts, and
                    // both trailing flags set.
                    bonus2 = new BonusControllerExplicit(entry.PriceContext, entry.Client, CashDesk, entry.Price, 0, 0, true, true);
                }
                else
                {
                    bonus2 = new BonusControllerExplicit(entry.PriceContext, entry.Client, CashDesk, entry.Price, 0, 0, true, true);
                }
                // Determine must run before the result properties are read. A line's accrual
                // amount stays 0 when the controller does not allow accrual, and only the accrued
                // amounts make up the returned sum.
                bonus2.Determine();
                entry.CanAddBonus = bonus2.IsCanAddBonuses;
                entry.BonusAmountToAdd = entry.CanAddBonus ? bonus2.BonusAmountToAdd : 0;
                sum += entry.BonusAmountToAdd;
            }

            return sum;
        }

        /// <summary>
        /// Пересчитывает количество начисляемых бонусов, для этого нужно что бы
        /// данные находились в актуальном состоянии.
        /// </summary>
        public decimal CountBonus(SuperAccount superAccount)
        {
            //Сбрасываем в 0, чтоб тут сосчитать актуальные данные
            ClearBonusToPay();
            ClearBonusToAdd();

            // Because both sides are cleared first, a null account or an account without money
            // returns 0 with every line and total already zeroed.
            if (superAccount == null)
                return 0;

            Money payMoney = superAccount.Money;

            if (payMoney == null)
                return 0;

            // Each line is reset before it is evaluated, so a line that ends up ignored adds 0 to
            // both totals.
            foreach (GoodsEntryEx entry in Check)
            {
                #region Рачет возможного кол-ва бонуссов
                //Бонусами оплатить можно все кроме добавления денег на счет
                //Этот код выполняется перед каждым редактированием суммы к оплате бонусами и суммы бонусов начисляемых клиенту, что обеспечивает актуальность хранимых данных.
                entry.CanPayBonus = false;
                entry.BonusAmount = 0;
                entry.CanAddBonus = false;
                entry.BonusAmountToAdd = 0;

                // то что поступило в счет порядка -> начислять не нужно
                bool ignoreMoneyDepursment = (entry.Good.StockType == StockName.Money) && (entry.Typegood != GoodsEntryEx.TypeGood.BookingOffsite) && (entry.Typegood != GoodsEntryEx.TypeGood.Booking);

                // Money-stock lines are skipped unless they are a booking or an offsite booking,
                // so topping up the account neither pays with bonuses nor earns them.
                if (!ignoreMoneyDepursment)
                {
                    BonusController bonus2;
                    if (entry.Typegood == GoodsEntryEx.TypeGood.BookingOffsite || entry.Typegood == GoodsEntryEx.TypeGood.Booking)
                    {
                        // SummaBonusToPay here is the running total from earlier lines, because it
                        // grows at the end of each iteration, so each controller sees how much
                        // bonus payment is already assigned ahead of it. Both branches pass
                        // identical arguments.
                        bonus2 = new BonusControllerExplicit(entry.PriceContext, superAccount, CashDesk, entry.Price, 0, SummaBonusToPay, true, true);
                    }
                    else
                    {

                        bonus2 = new BonusControllerExplicit(entry.PriceContext, superAccount, CashDesk, entry.Price, 0, SummaBonusToPay, true, true);
                    }
                    bonus2.Determine();
                    // Payment values are taken for every evaluated line. Accrual is taken only for
                    // non-money lines or for bookings, so an offsite booking on a money stock gets
                    // payment values but no accrual.
                    entry.CanPayBonus = bonus2.IsCanPayByBonuses;
                    entry.BonusAmount = bonus2.IsCanPayByBonuses ? bonus2.BonusAmount : 0;
                    //Этот блок выполняется, если не было типа денежная масса, а если было, то entry.CanAddBonuses и entry.BonusAmountToAdd останутся 0
                    if ((entry.Good.StockType != StockName.Money) || (entry.Typegood == GoodsEntryEx.TypeGood.Booking))
                    {
                        entry.CanAddBonus = bonus2.IsCanAddBonuses;
                        entry.BonusAmountToAdd = entry.CanAddBonus ? bonus2.BonusAmountToAdd : 0;
                    }
                }
                #endregion
                // Totals build up line by line, and only the accrual total is returned; the
                // payment total is read from SummaBonusToPay.
                SummaBonusToPay += entry.BonusAmount;
                SummaBonusToAdd += entry.BonusAmountToAdd;
            }

            return SummaBonusToAdd;
        }

        #endregion
        /// <summary>
        /// Проводит смену карты и складывает все операции в CheckSell, CheckReturn
        /// </summary>
        /// <param name="cold"></param>
        /// <param name="cnew"></param>
        /// <param name="pricec"></param>
        /// <param name="pricecnew"></param>
        /// <param name="sb"></param>
        /// <param name="checkReturn"></param>
        /// <param name="checkSell"></param>
        /// <returns></returns>
        public TransactionStack ExchangeCard(Card cold, Card cnew, out decimal pricec, out decimal pricecnew, StringBuilder sb, Check checkReturn, Check checkSell)
        {
            // The return and the issue are both recorded in this one stack, which is handed back
            // to the caller; its place is taken from Geography.
            TransactionStack ts = new TransactionStack
            {
                CurrentPlace = Geography // здесь пока место для кассовой операции обмена не важно
            };
            // The owner is read from the old card before it is returned, and the new card is
            // issued to that same owner. The return always runs before the issue, and pricec gets
            // the refund while pricecnew gets the new card's price.
            var client = cold.Owner;
            ReturnCard(ts, cold, out pricec, checkReturn);
            Issue(ts, cnew, client, out pricecnew, sb, checkSell);
            return ts;
        }
        private void ReturnCard(TransactionStack ts, Card c, out decimal price, Check checkReturn)
        {
            #region Определяем стоимость карты
            // The database manager stays open until the return operation and the check line have
            // been added as well.
            using (var db = new DbManager())
            {
                int clientMoneyId = c.Owner.Money.Id;
                var transactionDetail = db.GetTable<TransactionDetail>();
                var tmp = db.GetTable<TransactionDetail>();


                // Joins transaction details that share a master transaction: one detail that put
                // stock into this card and another that took money from the owner's account. The
                // first matching withdrawal amount becomes the price, and FirstOrDefault gives 0
                // when nothing matches.
                price = (from good in transactionDetail
                         join pay in tmp on good.MasterTransactionId equals pay.MasterTransactionId  // join начисления + списания
                         where
                             pay.StockInfoFrom.Id == clientMoneyId && // отмеченному счету
                             good.StockInfoTo.Id == c.Id              // пополнен картой
                         select pay.Amount).FirstOrDefault();         //Сумму списания

                // проверяем есть открытый трансфер на возврат карты
                var money = SkiObjectsHelper.FindMoney(_cashDesk);
                // An open pledge for this card in the cash desk's currency overrides the history
                // price, so the pledge amount is what gets refunded.
                var moneyPledge = MoneyPledge.FindOpenDetail(c.Owner.AccountStocks, money.Currency, c);
                if (moneyPledge != null)
                {
                    // если есть открытый трансфер, то всегда возвращаем залог
                    price = moneyPledge.Amount;
                }


                // смотрим список карт
                SuperAccount superAccount = c.Owner;
                // The owner's cards are searched by code so that the line's Good is the card as
                // held in the account; if no code matches, Good is null.
                var cards = superAccount.AccountStocks.FindAll<Card>()
                    .Select(a => a).ToList();

                // ищем нашу карту в списке карт
                var card = cards.Find(a => a.Code == c.Code);

                #endregion
                // The return is recorded with the price found above, and the same amount is added
                // to the return check as a cash payment. The line is marked as a return to the
                // account on the old card.
                GoodsEntryEx entry = new GoodsEntryEx(c.MediaType.Name, price);
                ReturnStockOnCashdesk.Return(ts, c.Owner, _cashDesk, c, price, false, DateTime.Now, false, entry);
                checkReturn.AddPay(PayType.Cashe, price);
                checkReturn.PayerCard = c;
                entry.Card = c;
                entry.Good = card;
                entry.ToAccount = true;
                entry.CLIENT = superAccount;
                entry.Typegood = GoodsEntryEx.TypeGood.Return;
                entry.Debt = true;
                checkReturn.Add(entry);
            }
        }
        private void Issue(TransactionStack ts, Card c, SuperAccount client, out decimal pricec, StringBuilder sb, Check checkSell)
        {
            // An unregistrable card stops the issue, and so does a stored card (Id not 0) that
            // does not belong to the cash desk's own account. In both cases a CashierException is
            // thrown before any price is computed.
            if (CanNotRegisterCard(c))
            {
                throw new CashierException(Properties.Resources.Cashier_UnknownCard);
            }

            if (c.Id != 0 && _cashDesk.SuperAccount.Id != c.Owner.Id)
            {
                throw new CashierException(Properties.Resources.Cashier_another);
            }
            #region Определяем стоимость карты
            PriceStack ps;
            try
            {
                // Price manager errors are rewrapped with the media-type message appended; a null
                // price stack, or one that does not allow the sale, also stops the issue.
                ps = _priceManager.Calculate(c.MediaType);
            }
            catch (PriceManagerException ex)
            {
                throw new CashierException(ex.Message + Properties.Resources.Cashier_ErrorMediaType, ex);
            }

            if (ps == null)
            {
                throw new CashierException(Properties.Resources.Cashier_NoPrice);
            }

            if (!ps.Allow)
            {
                throw new CashierException(string.Format(Properties.Resources.Cashier_NoTariff1, c.MediaType.Name));
            }

            // A client without a money stock gets a zero-balance one in the cash desk's currency,
            // inserted at once, before the card operations run.
            if (client.Money == null)
            {
                var addMoney = Money.Create(0, _cashDesk.Money.Currency, client);
                StockDataAccess<Money, MoneyAccessor>.CreateInstance().Insert(addMoney);

            }
            #endregion

            // если продается карта с бумажными номерами, они должны быть учтены
            if (c.MediaType.CodeEmitType == CodeEmit.ReelCard) SetReel();
            //инициализация карты данными из типа карты
            c = InitCard(c);

            var clientMoney = client.Money;

            #region регистрация карты и ее оборудование
            // The card is registered for the organization before its sale line is built, and the
            // sell check receives a cash payment equal to the computed card price.
            CardAccessorBase<Card, CategoriedStockWithCode, CardAccessor>.RegisterCard(c, _organization);

            checkSell.AddPay(PayType.Cashe, ps.Amount);
            checkSell.PayerCard = c;

            // The line's Good is the cash desk money stock, not the card; the card goes into the
            // Card field.
            GoodsEntryEx entry = new GoodsEntryEx(Properties.Resources.Cashier_NewCard, ps.Amount);
            entry.Card = c;
            entry.SetSuperAccount(client);
            entry.Debt = true;
            entry.SellDateTime = DateTime.Now;
            entry.Good = _cashdeskMoney;
            entry.ToAccount = true;
            checkSell.Add(entry);
            #endregion

            // The media type's sell action chooses between selling the card, which also passes the
            // client's money stock, and giving it out, which does not. The line type is set to
            // CardNew or CardRecharge to match.
            if (c.MediaType.SellAction == CardSellAction.Sell)//на продажу
            {
                SellCardActivity.Sell(ts, _cashDesk, _organization, client, c, clientMoney, _cashdeskMoney, ps.Amount, DateTime.Now, entry);
                entry.Typegood = GoodsEntryEx.TypeGood.CardNew;
            }
            else //на пополнение счета
            {
                GiveOutCardActivity.GiveOut(ts, _cashDesk, _organization, client, c, _cashdeskMoney, ps.Amount, DateTime.Now, entry);
                entry.Typegood = GoodsEntryEx.TypeGood.CardRecharge;
            }
            // pricec is assigned only after the card operation has run; any linked service is then
            // added to the same stack and sell check.
            pricec = ps.Amount;

            AddLinkedStock(ts, c, client, sb, checkSell);
        }

        private void AddLinkedStock(TransactionStack ts, Card c, SuperAccount client, StringBuilder sb, Check checkSell)
        {
            AccountStock linkedStock = null;
            // A linked category id of 0 means the media type has no linked service, so nothing is
            // added.
            if (c.MediaType.LinkedCategoryId == 0) return;
            using(DbManager db = new DbManager())
            {
                // The linked category decides which stock is looked up on the cash desk: an
                // abonement type stock or a count ticket type stock. Any other category, or a
                // stock that is not found, ends the method without a line.
                var cRes = DataAccessor<Category, CategoryAccessor>.CreateInstance(db).SelectByKey(c.MediaType.LinkedCategoryId);
                if (cRes is AbonementType)
                {
                    linkedStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<AbonementTypeStock>(CashDesk, cRes);
                }
                if(cRes is CountTicketType)
                {
                    linkedStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<CountTicketTypeStock>(CashDesk, cRes);
                }
                if (linkedStock == null)
                    return;
                var muasOperation = linkedStock as ITimePattern;
                List<TimingSchedule> scheduleList = null;
                // When the stock's time pattern needs a schedule, the TimingScheduleRequest
                // handler must supply one. A missing handler, no schedules, or an error flag
                // throws a CashierException, using the handler's description when there is one;
                // these checks sit outside the try below and are thrown unchanged.
                if (muasOperation != null && muasOperation.TimePattern.NeedsSchedule)
                {
                    TimePattern pattern = (linkedStock as ITimePattern).TimePattern;
                    if (TimingScheduleRequest == null)
                    {
                        throw new CashierException("TimingScheduleRequest event should be handled");
                    }
                    TimingScheduleRequestEventArgs args2 = new TimingScheduleRequestEventArgs
                    {
                        Pattern = pattern,
                        Good = linkedStock
                    };
                    TimingScheduleRequest(this, args2);
                    if ((args2.Schedules == null) || (args2.Schedules.Count == 0) || args2.Error)
                    {
                        throw new CashierException(string.IsNullOrEmpty(args2.ErrorDescription) ? Properties.Resources.Cashier_AddCheckEntryInternal_ScheduleNotSet : args2.ErrorDescription);
                    }
                    scheduleList = args2.Schedules;
                }

                try
                {
                    DateTime now = DateTime.Now;

                    // Price context for one unit of the linked category at the current moment, for
                    // this client.
                    PriceContext pc = _priceManager.InitPriceContext(linkedStock.StockCategory, null, null, Decimal.One, now, now, now, client, false);

                    decimal amountInMinutes = 0;
                    decimal price = 0;
                    
                    GoodsEntryEx.TypeGood tg = GoodsEntryEx.TypeGood.Selling;

                    GoodsEntryEx entry;
                    if (cRes is AbonementType)
                    {
                        // The abonement length comes from the type's default minutes, cut to whole
                        // minutes by the int cast. For example, 90 minutes gives a period from now
                        // to now plus 1h30, and that period is what gets priced.
                        pc.From = now;
                        var abTypeSt = (AbonementTypeStock)linkedStock;
                        amountInMinutes = abTypeSt.AbonementType.DefaultAmountInMinutes;
                        TimeSpan ts3 = new TimeSpan(0, (int)amountInMinutes, 0);
                        pc.To = pc.From + ts3;
                        price = _priceManager.Calculate(pc).Amount;
                        entry = new GoodsEntryEx(cRes.Name, price);

                        // The price is passed both as the item price and as the amount taken from
                        // the client's money, with seller-sourced discounts and the cash desk
                        // bonus stock.
                        SellAbonementForDeposit.Sell(
                                ref ts,
                                DateTime.Now,
                                _cashDesk,
                                client,
                                linkedStock as AbonementTypeStock,
                                price,
                                DateTime.Now,
                                amountInMinutes,
                                scheduleList,
                                client.Money,
                                price,
                                0,
                                MoneyNotEnoughPolitics.Unknown,
                                DiscountSource.Seller,
                                RuleDiscount,
                                null,
                                0,
                                SkiObjectsHelper.FindBonus(_cashDesk),
                                client,
                                0,
                                0,
                                false,
                                false,
                                false,
                                entry,
                                null
                            );
                        tg = GoodsEntryEx.TypeGood.AbonementSelling;
                    }
                    else
                    {
                        // Count tickets are priced on the context as initialized, without setting
                        // a period.
                        price = _priceManager.Calculate(pc).Amount;
                        entry = new GoodsEntryEx(cRes.Name, price);

                        SellTicketForDeposit.Sell(ref ts,
                            DateTime.Now,
                            _cashDesk,
                            client,
                            linkedStock as CountTicketTypeStock,
                            price,
                            DateTime.Now,
                            scheduleList,
                            client.Money,
                            price,
                            DiscountSource.Seller,
                            RuleDiscount,
                            null,
                            0,
                            SkiObjectsHelper.FindBonus(_cashDesk),
                            client,
                            0,
                            0,
                            false,
                            false,
                            false,
                            entry
                        );
                        tg = GoodsEntryEx.TypeGood.TicketSelling;
                    }
                    // Each linked sale appends a text line to the caller's builder and adds its
                    // price as a separate cash payment on the sell check, next to the card
                    // payment.
                    sb.Append(string.Format("Продана услуга {0} за {1} руб.\r\n", linkedStock.Name, price));
                    checkSell.AddPay(PayType.Cashe, price);

                    entry.SetSuperAccount(client);
                    entry.Card = c;
                    entry.Typegood = tg;
                    entry.Debt = true;
                    entry.SellDateTime = DateTime.Now;
                    entry.ToAccount = true;
                    entry.Good = linkedStock;
                    checkSell.Add(entry);
                }
                catch (Exception ex)
                {
                    // Any failure in pricing or selling, a CashierException included, is rewrapped
                    // with the same message and the original as the inner exception.
                    throw new CashierException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Проверка наличия в чеке карт данного клиента (нужна для проверки возможности оплаты бонусами)
        /// </summary>
        public bool CountAbonement(Card c)
        {
            // проверяем наличие в чеке карт данного клиента
            foreach (GoodsEntryEx entry in Check)
            {
                // Returns true at the first card or card-type line that either has the same code
                // as c or, when both cards are stored, has the same owner and that owner is a
                // client. No match, including an empty check, gives false.
                if (entry.Good.StockType == StockName.Card || entry.Good.StockType == StockName.CardType)
                {
                    // карты с одним кодом
                    if (c.Code == entry.CardCode)
                    {
                        return true;
                    }

                    //     или новая карта после возврата

                    if (c.Id != 0 && entry.Card.Id != 0 && c.Owner.Id == entry.Card.Owner.Id && c.Owner.IsClient)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Добавление строки в чек
        /// </summary>
        /// <param name="good">оказываемая услуга</param>
        /// <param name="c">карта</param>
        /// <param name="pc">информация для расчета цены</param>
        /// <param name="typegood">тип услуги (по умолчанию подзаказ - SP)</param>
        public GoodsEntryEx AddCheckEntry(AccountStock good, Card c, PriceContext pc, GoodsEntryEx.TypeGood typegood)
        {
            GoodsEntryEx entry;
            try
            {
                // Price errors while building the line become a CashierException without the inner
                // exception; the type is set before the shared add path runs.
                entry = new GoodsEntryEx(good, c, pc);
            }
            catch (PriceManagerException ex)
            {
                throw new CashierException(ex.Message);
            }
            entry.Typegood = typegood;
            return AddCheckEntry(entry);
        }

        public GoodsEntryEx AddCheckEntry(ReturnInfo info)
        {
            GoodsEntryEx entry;

            // The card and the customer are taken only from an operatable owner; otherwise both
            // are null and the line is priced with no client.
            var so = info.Stock.Owner;

            var card = (so.IsOperatable) ? so.FindFirst<Card>() : null;
            var customer = (so.IsOperatable) ? so : null;

            // A return of a cash desk stock is refused when the owner's first card is a discount
            // card.
            if (info.Stock.StockType == StockName.CashDesk && card != null && card.IsDiscount)
            {
                throw new CashierException(Properties.Resources.Cashier_NoReturnDiscount);
            }

            PriceContext pc;
            try
            {
                DateTime now = DateTimeExtensions.Now;

                // Money returns are priced on the cash desk money category instead of the stock's
                // own. Both contexts use TimeCheck as the third date.
                if (info.Stock.StockType == StockName.Money)
                {
                    pc = _priceManager.InitPriceContext(_cashDesk.Money.StockCategory, null, null, 1, now, now, TimeCheck, customer, false);

                }
                else
                {
                    pc = _priceManager.InitPriceContext(info.Stock.StockCategory, null, null, 1, now, now, TimeCheck, customer, false);
                }
            }
            catch (PriceManagerException ex)
            {
                throw new CashierException(ex.Message, ex);
            }

            // The returned amount is set as the context's fixed amount before the line is built
            // from it.
            pc.FixedAmount = info.Amount;

            try
            {
                entry = new GoodsEntryEx(info.Stock, card, pc);
                entry.Typegood = GoodsEntryEx.TypeGood.Selling;
                // The line is typed as Selling and keeps the original check detail id. A booking
                // stock also carries its booking info as a one-item list, which makes BonusRaspred
                // leave that line out of distribution.
                entry.SellCheckDetailId = info.CheckDetailId;

                if (info.Stock is BookingAccountStock)
                {
                    entry.ActivityBookingInfo = new List<ActivityBookingInfo>(new[] { (info.Stock as BookingAccountStock).ActivityBookingInfo });
                }
            }
            catch (PriceManagerException ex)
            {
                throw new CashierException(ex.Message, ex);
            }

            if (info.Stock is Card)
            {
                // For a card, the line text is the category name from the return info rather than
                // the default.
                entry.Text = info.Category.Name;
            }

            entry.CLIENT = customer;

            return AddCheckEntryInternal(entry);
        }

        public GoodsEntryEx AddCheckEntry(GoodsEntryEx entry)
        {
            // A ready-made line goes straight to the internal add path, with no extra checks here.
            return AddCheckEntryInternal(entry);
        }
    }

}
