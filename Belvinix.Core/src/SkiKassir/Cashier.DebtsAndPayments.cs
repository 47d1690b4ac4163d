/*
 * Turns a client's unpaid-order debt into debt-closing lines on the current check, splits a main
 * check's payment sums across a list of sub-checks, and prepares check lines for printing.
 * UnpaidTransactionsList reads the client's transactions, cancels entries that offset each other,
 * nets returns against sales and trims what is left to the debt; AddUnpaidTransactions turns that
 * result into entries on _check. Formmalcheck and FormPay share glavcheck's pay slots, extra
 * currencies and card sums among the checks in list order, and the last check in Formmalcheck
 * takes the remainder. These methods share the instance fields _check, _priceManager, _cashDesk
 * and _listPattern.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using static Belvinix.Core.Data.Access.CheckAccessor;
using Belvinix.Core.Data.Access.Reports.Client;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Properties;
using BLToolkit.Data;
using BLToolkit.Reflection;

namespace Belvinix.Core.SkiKassir
{
    public partial class Cashier
    {
        /// <summary>
        /// Returns the unpaid-order transactions that make up a negative debt, oldest first, and
        /// sets rest to the part of debt they do not cover. The work runs in stages on two
        /// in-memory lists: drop matched abonement reversals, cancel returns against the latest
        /// matching sale, net the remaining returns against adjustments, then cut the list down to
        /// the debt. The stages change Amount and AbsAmount on the loaded TransactionViewEntry
        /// objects.
        /// </summary>
        public List<TransactionViewEntry> UnpaidTransactionsList(SuperAccount cl, out decimal rest, decimal debt)
        {
            var transactionsData = ClientTransactionAccessor.CreateInstance();
            var beginDate = cl.RegisterTime.Date;
            // The end of the range is tomorrow's local time, so today's transactions are all
            // included.
            var endDate = DateTimeExtensions.LocalNow.AddDays(1);
            var transactions = transactionsData.SuperAccountTransactionsList(cl.Id, beginDate, endDate);
            //оставить только не внесенную оплату, проигнорировать наличие скидок
            List<TransactionViewEntry> unpaidTransactions =
                transactions.Where(
                    cust =>
                    cust.StockTypeIdFrom == StockName.UnpaidOrders &&
                    cust.GoodStockTypeIdTo != StockName.Discounts && 
                    cust.GoodStockTypeIdTo != StockName.UnpaidOrders && 
                    cust.GoodStockTypeIdTo != StockName.UnpaidOrdersCache && 
                    cust.Amount < 0 &&
                    cust.GoodStockTypeIdTo != StockName.Ski).OrderBy(cust => cust.TransTime).ToList();
            // Each stage removes items from the list it is looping over, which a foreach does not
            // allow, so it breaks after one removal and the outer while loop starts the scan
            // again.
            var repeat = unpaidTransactions.Count > 0;
            //поиск отмен неоплаченных заказов
            while (repeat)
            {
                foreach (var entry in unpaidTransactions)
                {
                    // This flag is reset for every entry, so the loop ends after a full pass in
                    // which no entry found a match.
                    repeat = false;
                    // Only abonement entries can match: the opposite is a positive transfer
                    // between the same two stocks in the reverse direction, with the same goods
                    // stock ids on both ends.
                    var opposite = transactions.Find(a => (a.Amount > 0) && (a.StockInfoIdFrom == entry.StockInfoIdTo) && (a.StockInfoIdTo == entry.StockInfoIdFrom) && (entry.GoodStockTypeIdTo == StockName.Abonement && a.GoodStockTypeIdTo == StockName.Abonement && entry.GoodStockInfoIdFrom == a.GoodStockInfoIdFrom && entry.GoodStockInfoIdTo == a.GoodStockInfoIdTo));
                    if (opposite != null)
                    {
                        unpaidTransactions.Remove(entry);
                        transactions.Remove(opposite);
                        repeat = unpaidTransactions.Count > 0;
                        break;
                    }
                }
            }
            //незакрытые операции
            var unclosedTransactions = transactions.Where(item => (item.StockTypeIdFrom == StockName.UnpaidOrders) && (item.GoodStockTypeIdTo != StockName.Discounts) && (item.GoodStockTypeIdTo != StockName.UnpaidOrders) && (item.GoodStockTypeIdTo != StockName.UnpaidOrdersCache) && (item.Amount > 0)).OrderBy(item => item.TransTime).ToList();
            //поиск возвратов неоплаченных заказов
            //неоплаченая операция возврат должна отмениться  на неоплаченную операцию продажа
            //при этом номера неоплаченных операций должны совпадать GoodSuperAccountIdTo
            var accounts = unclosedTransactions.Select(a => new { TransEntry = a, accountId = a.GoodSuperAccountIdTo }).ToList();
            // Each positive unpaid-order transaction (a return) cancels the most recent negative
            // one with the same GoodSuperAccountIdTo, and both leave their lists. Returns with no
            // matching sale stay in accounts and are netted in the next stage.
            repeat = accounts.Any();
            while (repeat)
            {
                foreach (var entry in accounts)
                {
                    repeat = false;
                    var account1 = entry;
                    // The order is newest first, so First() picks the latest sale for that
                    // account.
                    var entrylist = unpaidTransactions.Where(Item => (Item.Amount < 0) && (Item.StockTypeIdFrom == StockName.UnpaidOrders) && (Item.GoodSuperAccountIdTo == account1.accountId)).OrderByDescending(item => item.TransTime);
                    if (entrylist.Any())
                    {
                        var list = entrylist.First();
                        accounts.Remove(entry);
                        unpaidTransactions.Remove(list);
                        repeat = accounts.Count > 0;
                        break;
                    }
                }
            }
            //сопоставление остаточного движения на неоплаченных операциях
            //Here is an unpaid order (ski receiving) - 500
            //Here are 2 adjustments: 100 and 500
            //need: remove adjustments for -500
            //and to pay the remainder (sitting in transit 100) and leave an open 100
            repeat = accounts.Any();
            // A return is matched against the negative entries whose TransactionSuperAccountIdFrom
            // equals its account, newest first. For example, a 600 return against -100 and then
            // -500 removes both and brings the return to 0. A 100 return against -500 turns the
            // entry into -400 and closes the return.
            while (repeat)
            {
                // Set when a return is used up and removed from accounts; the pass then restarts.
                // A pass that closes no return ends the loop, and the returns still open are left
                // unused.
                var repeat1 = false;
                foreach (var entry in accounts)
                {
                    var account1 = entry;
                    var entrylist = unpaidTransactions.Where(Item => (Item.Amount < 0) && (Item.TransactionSuperAccountIdFrom == account1.accountId)).OrderByDescending(item => item.TransTime).ToList();
                    var more = entrylist.Any();
                    while (more)
                    {
                        var currententry = entrylist.First();
                        // The adjustment fits within what is left of the return, so it is removed
                        // and subtracted from the return.
                        if (currententry.AbsAmount <= entry.TransEntry.AbsAmount)
                        {
                            entrylist.Remove(currententry);
                            unpaidTransactions.Remove(currententry);
                            entry.TransEntry.Amount -= currententry.AbsAmount;
                            entry.TransEntry.AbsAmount = Math.Abs(entry.TransEntry.Amount);
                        }
                        else
                        {
                            // The adjustment is larger, so the whole return is taken off it and
                            // the adjustment stays in the list with a smaller value.
                            entry.TransEntry.Amount = 0;
                            currententry.Amount += entry.TransEntry.AbsAmount;
                            currententry.AbsAmount = Math.Abs(currententry.Amount);
                        }
                        if (entry.TransEntry.Amount <= 0)
                        {
                            accounts.Remove(entry);
                            repeat1 = true;
                            more = false;
                        }
                        else
                        {
                            more = entrylist.Any();
                        }
                    }
                    if (repeat1)
                    {
                        break;
                    }
                }
                repeat = repeat1 && accounts.Any();
            }
            //Восстановление порядка
            unpaidTransactions.Reverse();
            //отбрасывание лишних операций
            List<TransactionViewEntry> needtransactions = new List<TransactionViewEntry>();
            // After the reverse the list runs newest first, and debt is negative when money is
            // owed. Items are taken until the debt is used up, and the last one is cut to fit. For
            // example, with debt -300 and items -200, -150: amount becomes -100, then 50, so the
            // second item is set to -100 and amount to 0. If the items run out first, such as debt
            // -300 with only -200, rest is -100. With debt at zero or above nothing is taken and
            // rest equals debt.
            var amount = debt;
            foreach (var item in unpaidTransactions)
            {
                if (amount < 0)
                {
                    needtransactions.Add(item);
                    amount -= item.Amount;
                    if (amount <= 0)
                    {
                        continue;
                    }

                    item.Amount += amount;
                    amount = 0;
                }
            }
            rest = amount;
            // Puts the list back in oldest-first order.
            needtransactions.Reverse();
            return needtransactions;
        }

        /// <summary>
        /// Adds one debt-closing entry to _check for each transaction from UnpaidTransactionsList,
        /// charged to the card owner's money stock at the transaction's positive amount. It also
        /// adds one entry on the cash desk's money for any debt those transactions do not cover.
        /// Every new entry is linked back to good.
        /// </summary>
        private void AddUnpaidTransactions(GoodsEntryEx good)
        {
            var debt = GoodDebt(good);
            decimal rest;
            var unpaidTransactions = UnpaidTransactionsList(good.Card.Owner, out rest, debt);
            // One timestamp is taken for every price context, so all added entries carry the same
            // time.
            var approx = DateTimeExtensions.Now;
            unpaidTransactions.ForEach(a =>
                {
                    var cash = good.Card.Owner.Money;
                    var pricecontext = _priceManager.InitPriceContext(cash.StockCategory,
                        null,
                        null, 1, approx, approx, TimeCheck, null, false);
                    // Amount is negative for a debt, so the fixed price is positive.
                    pricecontext.FixedAmount = -a.Amount;
                    GoodsEntryEx entry = new GoodsEntryEx(cash, good.Card, pricecontext)
                    {
                        Text =  Resources.Cashier_AddUnpaidTransactions_DebtFor + GetLocalizedGoodName(a),
                        Idorganisation = a.ContractorId,
                        IsDebtClosingEntry = true
                    };
                    _check.Add(entry);
                    entry.LinkedGoods = good;
                });
            // A negative rest is the debt that no transaction accounts for; it becomes a separate
            // payment line charged to the cash desk.
            if (rest < 0)
            {
                var pricecontext = _priceManager.InitPriceContext(_cashDesk.Money.StockCategory,
                    null,
                    null, 1, approx, approx, TimeCheck, null, false);
                pricecontext.FixedAmount = -rest;
                GoodsEntryEx entry = new GoodsEntryEx(_cashDesk.Money, good.Card, pricecontext)
                {
                    Text = Resources.Cashier_AddUnpaidTransactions_PayingDebts,
                    Idorganisation = CashDesk.SuperAccount.Id
                };
                _check.Add(entry);
                entry.LinkedGoods = good;
            }
        }

        /// <summary>
        /// Returns localized name of TransactionViewEntry.GoodName
        /// </summary>
        /// <param name="transactionViewEntry">entry</param>
        /// <returns>Localized name</returns>
        private static string GetLocalizedGoodName(TransactionViewEntry transactionViewEntry)
        {
            // Falls back to the stored GoodName when there is no resource culture or when the
            // goods stock cannot be loaded.
            CultureInfo cultureInfo = Resources.Culture;

            if (cultureInfo == null)
            {
                return transactionViewEntry.GoodName;
            }

            // при каких-то условиях StockInfoIdTo = 0, 
            // и в этом StockInfo имя пустое, т.к. такого StockInfo и не существует.
            // Пусть что-нибудь пишется в чек..

            AccountStock goodAccountStock = AccountStockAccessor.CreateInstance().SelectByKey(transactionViewEntry.GoodStockInfoIdFrom);

            if (goodAccountStock == null)
            {
                return transactionViewEntry.GoodName;
            }

            return LookupInterfaceManager.GetLocalizedOrDefaultName(goodAccountStock.StockCategory, cultureInfo);
        }

        /// <summary>
        /// Returns the card's balance, as given by Nashete, for discount,
        /// UnpaidOrdersCacheAndLeaseExpense and correction goods. Any other good gets the balance
        /// only when it is zero or more. A negative balance is passed on only for pledge goods,
        /// offset by the owner's MoneyPledge amounts; for example -1000 with pledges of 300 gives
        /// -700. Every other good gets 0. A good with no card gives 0 before Card is used.
        /// </summary>
        public decimal GoodDebt(GoodsEntryEx good)
        {
            decimal sn = good.Card == null ? 0 : Nashete(good.Card);
            if (good.Typegood == GoodsEntryEx.TypeGood.Discounts || good.Typegood == GoodsEntryEx.TypeGood.UnpaidOrdersCacheAndLeaseExpense || good.Typegood == GoodsEntryEx.TypeGood.Correction)
            {
                return sn;
            }
            if (sn >= 0)
            {
                return sn;
            }
            if (good.Typegood != GoodsEntryEx.TypeGood.Pledge)
            {
                return 0;
            }
            decimal snpledge =
                good.Card.Owner.AccountStocks.FindAll<MoneyPledge>().Sum(a => a.Amount);
            return sn + snpledge;
        }


        public static bool Fisc(StateCheckPayType cur)
        {
            return cur.ChekPaytypeBank.CheckPayType.IsFiscal;
        }

        /// <summary>
        /// Negation of Fisc, shaped to be passed as a predicate.
        /// </summary>
        public static bool NoFisc(StateCheckPayType cur)
        {
            return !Fisc(cur);
        }

        /// <summary>
        /// Fills check's six pay slots with its share of glavcheck's payments. curAmount holds what
        /// the checks in list have been given so far. A check that is not last gets a share of
        /// slots 0, 1 and 4 in proportion to its sum. Slots 2, 3 and 5 then fill what remains,
        /// limited to what glavcheck has left in each. A last pass covers any gap from any slot.
        /// The last check gets exactly what glavcheck has left, which takes up truncation
        /// differences. list must not be empty, because Last() throws on an empty sequence.
        /// </summary>
        public void Formmalcheck(Check glavcheck, List<Check> list, Check check)
        {
            decimal[] curAmount = new decimal[6];
            for (uint i = 0; i < 6; i++)
            {
                curAmount[i] = list.Sum(t => t.GetPaySum(i));
            }
            bool[] curType = { true, true, false, false, true, false };
            if (list.Last() != check)
            {
                for (uint i = 0; i < 6; i++)
                {
                    if (curType[i])
                    {
                        // The share is cut down to two decimals. For example, slot 300 on a main
                        // sum of 1000 and a check sum of 250 gives 300*250/1000*100 = 7500, which
                        // is added as 75. A zero main sum gives 0 and avoids dividing by zero.
                        decimal excess = glavcheck.Sum == 0
                            ? 0
                            : Math.Truncate(glavcheck.GetPaySum(i)*check.Sum/glavcheck.Sum*100);
                        check.AddPay(i, excess/100);
                    }
                }
                for (uint i = 0; i < 6; i++)
                {
                    if (!curType[i])
                    {
                        decimal rest = check.Sum - check.GetPaySum();
                        check.AddPay(i, Math.Min(rest, glavcheck.GetPaySum(i) - curAmount[i]));
                    }
                }
                for (uint i = 0; i < 6; i++)
                {
                    decimal s = check.Sum - check.GetPaySum();
                    if (s > 0)
                    {
                        decimal a = Math.Min(s, glavcheck.GetPaySum(i) - curAmount[i] - check.GetPaySum(i));
                        check.AddPay(i, a);
                    }
                }
            }
            else
            {
                for (uint i = 0; i < 6; i++)
                {
                    check.AddPay(i, glavcheck.GetPaySum(i) - curAmount[i]);
                }
            }
        }

        /// <summary>
        /// Hands out glavcheck's extra currencies and card sums to the checks in list order.
        /// Working copies hold the balances still unassigned, so glavcheck's own lists keep their
        /// amounts. A check's list is replaced only when something was given to it.
        /// </summary>
        public void FormPay(Check glavcheck, List<Check> list)
        {
            //Формирование дополнительных валют
            if (glavcheck.ListDopCurrency != null)
            {
                var ListDopCurrency = new List<StateCheckPayType>();
                glavcheck.ListDopCurrency.ForEach(a =>
                    {
                        StateCheckPayType ne = TypeAccessor.CreateInstance<StateCheckPayType>();
                        ne.ChekPaytypeBank = a.ChekPaytypeBank;
                        ListDopCurrency.Add((ne));
                        // Rest starts at the full amount of that currency on the main check and
                        // goes down as checks take from it.
                        ne.Rest = a.FromAccount;
                    });
                foreach (Check check in list)
                {
                    List<StateCheckPayType> cur = new List<StateCheckPayType>();

                    //Только доп валюта может быть фискальной
                    decimal sumfisc = check.GetPaySum(4);
                    decimal sumnofisc = check.GetPaySum(5);

                    foreach (StateCheckPayType t in ListDopCurrency)
                    {
                        // Fiscal currencies are taken from pay slot 4 and non-fiscal ones from
                        // slot 5, each up to the currency's remaining balance.
                        decimal send = t.ChekPaytypeBank.CheckPayType.IsFiscal
                            ? Math.Min(sumfisc, t.Rest)
                            : Math.Min(sumnofisc, t.Rest);
                        t.Rest -= send;
                        if (send > 0)
                        {
                            StateCheckPayType ch = TypeAccessor.CreateInstance<StateCheckPayType>();
                            ch.ChekPaytypeBank = t.ChekPaytypeBank;
                            ch.FromAccount = send;
                            cur.Add(ch);
                            if (t.ChekPaytypeBank.CheckPayType.IsFiscal)
                            {
                                sumfisc -= send;
                            }
                            else
                            {
                                sumnofisc -= send;
                            }
                        }
                    }
                    if (cur.Count > 0)
                    {
                        check.ListDopCurrency = cur;
                    }
                }
            }
            //Формирование карты абонента
            if (glavcheck.ListSA != null)
            {
                List<SuperAccountSumm> ListSA = new List<SuperAccountSumm>();
                glavcheck.ListSA.ForEach(a =>
                    {
                        SuperAccountSumm ne = new SuperAccountSumm
                                                  {
                                                      Summa = a.Summa,
                                                      SA = a.SA,
                                                      card = a.card
                                                  };
                        ListSA.Add(ne);
                    });
                // The Account payment minus the card sums is the abonement part. Each check's
                // Account payment draws from it first, and the rest is spread over the card
                // entries in order. For example, 1000 on Account with 400 on cards leaves 600. A
                // check with 700 then takes 600 plus 100 from the first card, and a later check
                // with 300 takes all of it from cards.
                decimal insuranceRest = glavcheck.ListSA.Sum(a => a.Summa);
                decimal abonementRest = glavcheck.GetPaySum(PayerType.Account);
                abonementRest -= insuranceRest;
                foreach (Check check in list)
                {
                    List<SuperAccountSumm> cur = new List<SuperAccountSumm>();
                    decimal abonementCheckRest = check.GetPaySum(PayerType.Account);
                    decimal summaAbonement;
                    summaAbonement = 0;
                    if (abonementRest > 0)
                    {
                        summaAbonement = Math.Min(abonementCheckRest, abonementRest);
                    }
                    abonementRest -= summaAbonement;
                    decimal insuranceCheckRest = abonementCheckRest - summaAbonement;
                    foreach (SuperAccountSumm t in ListSA)
                    {
                        decimal summCard = Math.Min(insuranceCheckRest, t.Summa);
                        if (summCard > 0)
                        {
                            SuperAccountSumm ch = new SuperAccountSumm
                                                      {
                                                          Summa = summCard,
                                                          SA = t.SA,
                                                          card = t.card
                                                      };
                            t.Summa -= summCard;
                            cur.Add(ch);
                            insuranceCheckRest -= summCard;
                        }
                    }
                    if (cur.Count > 0)
                    {
                        check.ListSA = cur;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the time pattern names of the check's goods
        /// </summary>
        /// <param name="printcheck"> </param>
        private void FormTimePattern(Check printcheck)
        {
            // Only abonement and count-ticket goods get a pattern name, taken from _listPattern by
            // their type's TimePatternId. Other entries, and ones with no matching pattern, keep
            // their current name.
            foreach (GoodsEntryEx entry in printcheck)
            {

                TimePattern tp = null;
                if (entry.Good.StockType == StockName.AbonementTypeStock)
                {
                    AbonementTypeStock ab = (AbonementTypeStock)entry.Good;
                    tp = _listPattern.Find(a => a.Id == ab.AbonementType.TimePatternId);
                }
                if (entry.Good.StockType == StockName.CountTicketTypeStock)
                {
                    CountTicketTypeStock ticket = (CountTicketTypeStock)entry.Good;
                    tp = _listPattern.Find(a => a.Id == ticket.TicketType.TimePatternId);
                }
                if (tp != null)
                {
                    entry.TimePatternName = tp.Name;
                }
            }
        }

        /// <summary>
        /// Returns true only when every listed account exists, is not an organization, has a money
        /// stock, and that stock holds at least the requested Summa. It stops at the first failure,
        /// returns true for an empty list, and uses one DbManager for all lookups.
        /// </summary>
        public bool TestAccount(List<SuperAccountSummEx> list)
        {
            using (DbManager dbManager = new DbManager())
            {
                SuperAccountAccessor data = SuperAccountAccessor.CreateInstance(dbManager);
                foreach (SuperAccountSummEx tmp in list)
                {
                    SuperAccount account = data.SelectByKey(tmp.SuperAccountId);
                    if (account == null)
                    {
                        return false;
                    }
                    if (account.IsOrganization)
                    {
                        return false;
                    }
                    Money money = account.Money;

                    if (money == null)
                    {
                        return false;
                    }
                    if (money.Amount < tmp.Summa)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the print lines by merging goods entries with equal Text and Price into one
        /// line. Its count is the number of merged entries, not their quantities, and entries that
        /// are not goods are skipped.
        /// </summary>
        public void GroupCheck(Check printCheck)
        {
            // Clearing first means a repeat call rebuilds the lines rather than adding to the old
            // counts.
            printCheck.PrintCheckEntries.Clear();

            foreach (CheckEntry entry in printCheck)
            {
                GoodsEntryEx er = entry as GoodsEntryEx;
                if (er != null)
                {
                    var ge = printCheck.PrintCheckEntries.Find(a => (a.Text == er.Text) && (a.Price == er.Price));
                    if (ge == null)
                    {
                        GoodsEntry newrrr = new GoodsEntry(er.Text, er.Price, 1);
                        printCheck.PrintCheckEntries.Add(newrrr);
                    }
                    else
                    {
                        ge.Count += 1;
                    }
                }
            }
        }

    }
}
