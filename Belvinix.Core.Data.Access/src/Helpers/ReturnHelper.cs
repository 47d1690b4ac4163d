/*
 * Builds, for a SuperAccount, the list of stocks a client can return together with the price to
 * refund. GetReturnInfo keeps the account's stocks whose type was asked for and that pass
 * IsActive, then GetReturnInfoInatance looks up each stock's sale. A sale is taken first from a
 * Money payment in the same master transaction, otherwise from a cross-transaction query, while
 * count goods get one entry per sale still held. Entries with no sale found are dropped, and
 * TryGetOne picks the single entry when it is unambiguous. ReturnInfo carries the result and shows
 * a card's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Ticket;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Common;

namespace Belvinix.Core.Data.Access.Helpers
{
    public static class ReturnHelper
    {
        public static List<ReturnInfo> GetReturnInfo(SuperAccount sa)
        {
            // Default set of stock types checked for a return; Money and any type not listed are
            // skipped unless passed explicitly.
            return GetReturnInfo(sa, StockName.Abonement, StockName.Ticket, StockName.Row, StockName.Sign, StockName.CountGood, StockName.Bracelet);
        }

        public static List<ReturnInfo> GetReturnInfo(SuperAccount sa, params StockName[] names)
        {
            // The query is lazy: it runs only when ToList is called below, so it is enumerated
            // while db is still open.
            Func<DbManager, IEnumerable<ReturnInfo>> getInfo = db =>
                                                               from @acc in sa.AccountStocks.OfType<AccountStock>()
                                                               where IsActive(sa, @acc) &&
                                                                     names.Contains(@acc.StockType)
                                                               from ret in GetReturnInfoInatance(db, sa, @acc)
                                                               select ret;
            using (DbManager db = new DbManager())
            {
                // BuyCounter is the number of prices found; 0 means no sale was found, so the
                // stock is not offered for return.
                return getInfo(db).Where(ri => ri.BuyCounter > 0).ToList();
            }
        }

        /// <summary>
        /// Returns an entry only when exactly one stock qualifies and it has a single price; with
        /// two entries, or one entry with two prices, the result is null.
        /// </summary>
        public static ReturnInfo TryGetOne(List<ReturnInfo> infos)
        {
            if (infos.Count == 1 && infos[0].OneAmount)
            {
                return infos[0];
            }

            return null;
        }

        /// <summary>
        /// Decides whether a stock is returnable now. Order matters: inactive stocks and used-up
        /// count tickets exit first, and bookings are decided by their own status alone. Only after
        /// that is the time pattern checked.
        /// </summary>
        private static bool IsActive(SuperAccount sa, AccountStock a)
        {
            if (!a.IsActive) return false;
            if (a is CountTicket && a.Amount <= 0) return false;
            if (a is BookingAccountStock)
            {
                BookingAccountStock bks = a as BookingAccountStock;
                // A booking counts only while its status is still New and its parent is a Money
                // stock.
                return bks.ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.New &&
                       bks.GetParent() is Money;
            }
            if (a is Abonement)
            {
                // An abonement with bookings stays returnable if at least one booking is still
                // New; an abonement with no bookings goes on to the time check.
                var bookings = sa.FindAll<BookingAccountStock>().Where(b => b.Parent.Id == a.Id).ToList();
                if (bookings.Count > 0)
                {
                    if (bookings.All(
                        g => g.ActivityBookingInfo.BookingStatus != ActivityBookingInfoStatus.New))
                    {
                        return false;
                    }
                }
            }
            ITimeable list = a as ITimeable;
            // Stocks without a time pattern need no time check.
            if (list == null || list.TimePattern.Type == TimePatternType.None)
            {
                return a.IsActive;
            }
            var dt = DateTimeExtensions.Now;
            // TryActivate fills Start and End for the current moment so they can be compared.
            // UndoActivate is called once they have been read, so the trial activation is not left
            // on the stock.
            list.TryActivate(false, dt);
            // && binds tighter than ||, so the result is true when now lies between Start and End,
            // when Start is still ahead, or when no pattern got applied; e.g. a pass starting
            // tomorrow stays returnable.
            var b1 = dt >= list.Start && list.End >= dt || list.Start >= dt || !list.IsTimePatternApplied;
            list.UndoActivate();
            return b1;
        }

        /// <summary>
        /// Row type for the fallback query; ExecuteList fills it from the Amount and TransTime
        /// columns by name.
        /// </summary>
        public class PricesHelper { public Decimal Amount; public DateTime TransTime; }

        /// <summary>
        /// Prices of cross transactions into the stock, oldest first, so the first row gives the
        /// sell time and the last row the latest price.
        /// </summary>
        private const string _query = @"SELECT v.Amount, v.TransTime 
					FROM v_CrossTransactions v
					WHERE CrossStockInfoIdTo = @AccountStockId
						AND v.StockTypeFrom = 1
					ORDER BY TransTime
				";

        /// <summary>
        /// Returns one entry for an ordinary stock, as a sequence so that count goods can return
        /// several. The price comes from a Money payment in the same master transaction as the
        /// detail moving the stock to this account, and from the cross-transaction query when there
        /// is none.
        /// </summary>
        private static IEnumerable<ReturnInfo> GetReturnInfoInatance(DbManager db, SuperAccount sa, AccountStock a)
        {
            ReturnInfo retinf = new ReturnInfo(a);
            CountGood countGood = a as CountGood;
            if (countGood != null)
            {
                // countGood is typed CountGood, so this call binds to the per-sale overload.
                return GetReturnInfoInatance(db, sa, countGood);
            }
            retinf.Category = a != null ? a.StockCategory : null;
            LinqToDB.ITable<TransactionDetail> tds = db.GetTable<TransactionDetail>();
            // With no ordering, FirstOrDefault takes whichever matching sale the database returns
            // first; a hit yields exactly one price.
            var resSell = (from good in tds
                           join pay in tds on good.MasterTransactionId equals
                               pay.MasterTransactionId
                           where pay.StockInfoFrom.StockType == StockName.Money
                               && good.SuperAccountIdTo == sa.Id
                               && good.StockInfoTo.Id == a.Id
                           select new
                               {
                                   Amount = pay.Amount,
                                   CheckDetailId =
                       pay.MasterTransaction.CheckDetailId,
                                   TransTime =
                       pay.MasterTransaction.TransTime,
                               }).
                    FirstOrDefault();

            List<Decimal> rets;
            if (resSell != null)
            {
                retinf.SellTime = resSell.TransTime;
                rets = new List<Decimal>();
                rets.Add(resSell.Amount);
            }
            else
            {
                // Fallback when no direct Money payment exists; it may return several prices or
                // none.
                List<PricesHelper> pricesInfo = db.SetCommand(_query,
                    db.Parameter("@AccountStockId", a.Id)).
                    ExecuteList<PricesHelper>();
                if (pricesInfo.Count > 0)
                {
                    retinf.SellTime = pricesInfo.First().TransTime;
                }
                rets = pricesInfo.Select(b => b.Amount).ToList();
            }

            // Example: fallback prices 100 then 120 give BuyCounter 2, OneAmount and Checked
            // false, Amount 120, and the sell time of the 100 row. A single price is pre-checked.
            retinf.OneAmount = rets.Count == 1;
            retinf.Amount = 0;
            retinf.Checked = retinf.OneAmount;
            retinf.BuyCounter = rets.Count;
            // A card with no price found is still pre-checked, with Amount 0. Its BuyCounter of 0
            // still drops it from the GetReturnInfo(sa, names) list.
            if (a is Card && rets.Count == 0)
            {
                retinf.Checked = true;
            }
            if (rets.Count > 0)
            {
                retinf.Amount = rets[rets.Count - 1];
            }
            if (resSell != null)
            {
                // Only the direct Money sale carries a check detail; fallback entries keep null.
                retinf.CheckDetailId = resSell.CheckDetailId;
            }
            return new ReturnInfo[] { retinf };
        }

        /// <summary>
        /// Example: with five sales ordered by time and 3 units held, the first two are skipped and
        /// the last three give entries. A sale moving 3 units for 300 gives Amount 100. Amount is
        /// cast to int, so a fractional held count is truncated, and holding more units than there
        /// are sales keeps every sale.
        /// </summary>
        private static IEnumerable<ReturnInfo> GetReturnInfoInatance(DbManager db, SuperAccount sa, CountGood countGood)
        {
            LinqToDB.ITable<TransactionDetail> tds = db.GetTable<TransactionDetail>();
            // One entry per sale: the detail that moved the good onto this account paired with the
            // Money detail of the same master transaction, at the price of one unit (the desk
            // takes one unit back).
            var sells = (from good in tds
                         join pay in tds on good.MasterTransactionId equals pay.MasterTransactionId
                         where pay.StockInfoFrom.StockType == StockName.Money
                             && good.SuperAccountIdTo == sa.Id
                             && good.StockInfoTo.Id == countGood.Id
                         orderby pay.MasterTransaction.TransTime, good.MasterTransactionId
                         select new
                             {
                                 // Units moved in this sale; the payment divided by it gives the
                                 // unit price.
                                 Count = good.Amount,
                                 Amount = pay.Amount,
                                 CheckDetailId = pay.MasterTransaction.CheckDetailId,
                                 TransTime = pay.MasterTransaction.TransTime,
                             }).ToList();
            // Only as many sales as units the client still holds, the latest ones.
            return sells.Skip(Math.Max(0, sells.Count - (int)countGood.Amount)).Select(s => new ReturnInfo(countGood)
                {
                    Category = countGood.StockCategory,
                    Amount = s.Amount / s.Count,
                    SellTime = s.TransTime,
                    CheckDetailId = s.CheckDetailId,
                    OneAmount = true,
                    Checked = true,
                    BuyCounter = 1,
                }).ToList();
        }

        /// <summary>
        /// For callers that already hold a DbManager. For a count good it returns only the earliest
        /// kept sale, or null when none is kept.
        /// </summary>
        public static ReturnInfo GetReturnInfo(DbManager db, SuperAccount sa, AccountStock a)
        {
            return GetReturnInfoInatance(db, sa, a).FirstOrDefault();
        }

        public static ReturnInfo GetReturnInfo(SuperAccount sa, AccountStock a)
        {
            // Opens its own DbManager, which is disposed once the entry is built.
            using (DbManager db = new DbManager())
            {
                return GetReturnInfoInatance(db, sa, a).FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Result row for one returnable stock: Checked marks it pre-selected, Amount is the refund
    /// price and BuyCounter the number of prices found.
    /// </summary>
    public class ReturnInfo : INamedEntity
    {
        public bool Checked;
        public decimal Amount;
        public Category Category;
        public AccountStock Stock;
        public bool OneAmount;
        public decimal BuyCounter;
        public int? CheckDetailId;
        public List<StateCheckPayReturn> ListPay;
        public DateTime SellTime;

        public ReturnInfo(AccountStock stock)
        {
            Stock = stock;
        }

        public string Name
        {
            get
            {
                // A card shows its display name, falling back to its category name when that is
                // blank.
                Card card = Stock as Card;
                if (card != null)
                {
                    var disp = card.DisplayName;
                    if (!string.IsNullOrWhiteSpace(disp))
                        return disp;
                    return card.StockCategory.Name;
                }
                return Stock.Name;
            }
            // Name is derived from Stock, so assignments are ignored.
            set { }
        }
    }
}
