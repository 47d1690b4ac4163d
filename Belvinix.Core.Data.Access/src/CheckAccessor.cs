/*
 * Saves cash-register checks to the database through BLToolkit DbManager and rebuilds sale entries
 * from the saved rows. InKlenta writes one ClassCheck header row. InsertCurrency then writes
 * CheckPay rows, and InKlenta writes one ClassCheckDetail per entry, whose ExtendedData holds XML
 * built by a Pack overload. Unpack reverses this for a stored detail: it picks the parameter type
 * from the TypeGood code that Pack stored. ZapError, ZapNonError and ChangeStatus later set the
 * status and error columns of a header, and WriteTransaction puts transaction data into payment
 * rows that already exist. Each insert and update opens its own DbManager, so the rows of one
 * check are written by separate calls rather than through one shared connection object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using System.Xml.Serialization;
using AAASecurity;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Обработчик работы с чеками в БД
    /// </summary>
    public class CheckAccessor
    {
        /// <summary>
        /// Список чеков
        /// </summary>
        public List<ClassCheckEx> CheckEx;
        /// <summary>
        /// Второй список чеков
        /// </summary>
        public List<ClassCheckEx> CheckEx1;

        /// <summary>
        /// Список чеков
        /// </summary>
        public List<ClassCheck> ListCheck;

        /// <summary>
        /// Делегат в чужую сборку
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public delegate decimal InAccount(Card card);

        /// <summary>
        /// Событие Delegate в чужую сборку
        /// </summary>
        public event InAccount In_Account;

        /// <summary>
        /// Вставка ошибки в чек
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ex"></param>
        public void ZapError(int id, PosPrinterException ex)
        {
            // Passes the printer exception's message and Number to the string overload, so the
            // same 100-character limit on the text applies.
            ZapError(id, ex.Message, ex.Number);
        }

        /// <summary>
        /// Вставка успешного статуса в чек
        /// </summary>
        /// <param name="id"></param>
        public void ZapNonError(int id)
        {
            // Sets Status to 1 on the header with this CheckId. CashInOut and InKlenta insert
            // headers with Status 0, and ChangeStatus can move a status later. If no row has the
            // id, the update changes nothing.
            using (var db = new DbManager())
            {
                db.GetTable<ClassCheck>()
                    .Where(
                        check => check.CheckId == id)
                    .Set(x => x.Status, 1).Update();
            }
        }        

        /// <summary>
        /// Конструктор
        /// </summary>
        public CheckAccessor()
        {
            // Only the two ClassCheckEx lists are created here. ListCheck stays null until
            // ReadCheck assigns it.
            CheckEx = new List<ClassCheckEx>();
            CheckEx1 = new List<ClassCheckEx>();            
        }

        /// <summary>
        /// Запись ошибки в чек
        /// </summary>
        /// <param name="id"></param>
        /// <param name="error"></param>
        /// <param name="osh"></param>
        public void ZapError(int id, string error, int osh)
        {
            // TextError keeps at most the first 100 characters: a 150-character message is stored
            // as characters 0 to 99, and a 40-character one is kept whole. error must not be null,
            // because Length is read before anything else.
            string erroru = error.Length > 100 ? error.Substring(0, 100) : error;
            using (var db = new DbManager())
            {
                // Error gets the numeric code and TextError the shortened text. Status is not
                // touched, so the check keeps whatever status it had before.
                db.GetTable<ClassCheck>()
                  .Where(
                      check => check.CheckId == id)
                  .Set(x => x.Error, osh).Set(x => x.TextError, erroru).Update();
            }
        }

        /// <summary>
        /// Внесение, изъятие
        /// </summary>
        /// <param name="numberKass"></param>
        /// <param name="summa"></param>
        /// <param name="smena"></param>
        /// <param name="number"></param>
        /// <param name="kkmId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int CashInOut(int numberKass, decimal summa, int smena, int number, int kkmId, int userId)
        {
            // Builds a header for a cash deposit or withdrawal. The sign of summa chooses the
            // operation type and stays on the amounts; it is not turned into an absolute value.
            var check = new ClassCheck();
            check.Cassa = numberKass;
            check.Smena = smena;
            check.Nomer = number;
            // Zero counts as a deposit. summa 0 gives InMoney; summa -500 gives OutMoney with Nal
            // and Summa both -500.
            check.TypeOper = summa >= 0 ? (int) CheckType.InMoney : (int) CheckType.OutMoney;
            check.Nal = summa;
            // The whole amount goes to the cash column, and the cashless and account columns stay
            // 0. This method writes no CheckPay rows, only the header and one detail.
            check.Beznal = 0;
            check.Chet = 0;
            check.Summa = summa;
            check.Status = 0;
            check.Error = 0;
            check.Data = DateTimeExtensions.Now;
            check.KkmId = kkmId;
            check.UserId = userId;

            // The header is inserted first because the detail row needs the CheckId that Insert
            // reads back from the identity column.
            int checkid = Insert(check);
            // The detail label follows the same sign rule as TypeOper. A withdrawal gets the
            // withdrawal label and a price equal to the negative summa.
            string nameDetail = summa >= 0 ? "Внесение денег" : "Изъятие денег";
            var checkDetail = new ClassCheckDetail
                                  {
                                      CheckId = checkid,
                                      Name = nameDetail,
                                      Count = 1,
                                      Price = summa
                                  };
            // Returns the header's CheckId, not the id of the detail row.
            Insert(checkDetail);
            return checkid;
        }

        /// <summary>
        /// Запись обратных свзязей в проданных товаров
        /// </summary>
        /// <param name="printcheck"></param>
        public void WriteReturnCheckDetail(Check printcheck)
        {
            // Links each sold detail row to the detail row of its return. For every GoodsEntryEx,
            // the row whose Id equals SellCheckDetailId gets ReturnCheckdetailId set to the
            // entry's CheckDetailId.
            using (var db = new DbManager())
            {
                // InKlenta sets CheckDetailId on each entry as it inserts details. The value
                // written here is the new return detail's id only when this runs after InKlenta
                // has written the return check. Entries that are not GoodsEntryEx are skipped.
                foreach (var goodt in printcheck)
                {
                    var good = goodt as GoodsEntryEx;
                    if (good != null)
                    {
                        db.GetTable<ClassCheckDetail>()
                            .Where(
                                checkd => checkd.Id == good.SellCheckDetailId)
                            .Set(checkd => checkd.ReturnCheckdetailId, good.CheckDetailId).Update();
                    }
                }
            }

        }

        /// <summary>
        /// Запись чека в Клэнту
        /// </summary>
        /// <param name="printcheck"></param>
        /// <param name="numberKass"></param>
        /// <param name="smena"></param>
        /// <param name="number"></param>
        /// <param name="listSa"></param>
        /// <param name="timeCheck"></param>
        /// <param name="discountId"></param>
        /// <param name="ruleDiscountId"></param>
        /// <param name="discountCard"></param>
        /// <returns></returns>
        public int InKlenta(Check printcheck, int numberKass, int smena, int number, List<SuperAccountSumm> listSa = null,
                            DateTime? timeCheck = null, int discountId = 0, int ruleDiscountId = 0, Card discountCard = null)
        {
            
            // The header fields match CashInOut, but the amounts come from the check's payments,
            // split by payer type, instead of from one sum.
            var check = new ClassCheck();
            check.Cassa = numberKass;
            check.Smena = smena;
            check.Nomer = number;
            check.TypeOper = printcheck.Regime == Check.Regimes.Sell ? (int)CheckType.Sell : (int)CheckType.Return;
            // z is 1 for Sell and -1 for any other regime. A return of 300 paid in cash is stored
            // as Nal -300 and Summa -300.
            var z = printcheck.Regime == Check.Regimes.Sell ? 1m : -1m;        //К какому знаку привести суммы оплат и что записать в Summa
            check.Nal = printcheck.GetPaySum(PayerType.Cash) * z;
            check.Beznal = printcheck.GetPaySum(PayerType.Cashless) * z;
            check.Chet = printcheck.GetPaySum(PayerType.Account) * z;
            check.Bonus = printcheck.GetPaySum(PayerType.Bonus) * z;
            // Currency and credit-card payments share one column. On a sale, 100 in currency plus
            // 50 by credit card gives Currency 150.
            check.Currency = (printcheck.GetPaySum(PayerType.Currency) + printcheck.GetPaySum(PayerType.CreditCard)) * z;
            check.BonusToAdd = printcheck.BonusToAdd;
            check.Card = printcheck.Codcard;
            // Summa adds the five columns that already carry the sign, so it has the same sign as
            // they do. BonusToAdd is copied without the sign factor. CheckAccount later compares a
            // balance with the negated Summa.
            check.Summa = check.Nal + check.Beznal + check.Chet + check.Bonus + check.Currency;
            check.Status = 0;
            check.Error = 0;
            check.Data = DateTimeExtensions.Now;
            // The check's user must be a SecuritySubject, or the cast throws. A null user passes
            // the cast and then fails when Id is read.
            check.UserId = ((SecuritySubject)printcheck.user).Id;
            check.KkmId = printcheck.PrinterId;
            

            // ExtendedData holds different XML depending on the regime. Sales get
            // CheckExtendedData with discount ids, the debt flag and the super-account sums; other
            // regimes get ReturnCheckExtendedData.
            if (printcheck.Regime == Check.Regimes.Sell)
            {
                var chd = new CheckExtendedData();
                if (listSa != null && listSa.Count > 0)
                {
                    // Each SuperAccountSumm is reduced to the account id and its sum, so the XML
                    // holds plain values instead of the account object. A null or empty list
                    // leaves ListSa null.
                    var newlistSa = new List<SuperAccountSummEx>();
                    listSa.ForEach(a => { var c = new SuperAccountSummEx(); c.SuperAccountId = a.SA.Id; c.Summa = a.Summa; newlistSa.Add(c); });
                    chd.ListSa = newlistSa;
                }
                // A null timeCheck falls back to the current time, so TimeCheck is always set in
                // the stored XML.
                chd.TimeCheck = timeCheck ?? DateTimeExtensions.Now;
                chd.RuleDiscountId = ruleDiscountId;
                chd.DiscountId = discountId;
                // The debt flag for the whole check comes from the first entry only. First throws
                // on an empty check, and the entry must be a GoodsEntryEx or the next line fails
                // on null.
                var good = printcheck.First() as GoodsEntryEx;
                chd.Debt = good.Debt;
                // The serializer is fetched by type from XmlSerializerHelper. The written bytes
                // are decoded as UTF-8 and stored as text in the header.
                var serializer = XmlSerializerHelper.GetSerializer(typeof(CheckExtendedData));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, chd);

                    check.ExtendedData = Encoding.UTF8.GetString(stream.ToArray());
                }
            } else
            {
                // Return headers carry only the time; no discount, debt or super-account data is
                // stored for them.
                var chd = new ReturnCheckExtendedData();
                chd.TimeCheck = timeCheck ?? DateTimeExtensions.Now;

                var serializer = XmlSerializerHelper.GetSerializer(typeof(ReturnCheckExtendedData));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, chd);
                    check.ExtendedData = Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            // The header goes in first so its identity can serve as CheckId for the payment and
            // detail rows. Insert also writes that id back into check.CheckId.
            int checkid = Insert(check);
            // InsertCurrency reads the signed column values from check, so it must run after they
            // are filled. The sell flag gives it the same sign factor as z.
            InsertCurrency(printcheck, checkid, check, printcheck.Regime == Check.Regimes.Sell);
            using (var db = new DbManager())
            {
                foreach (var goodt in printcheck)
                {
                    var good = goodt as GoodsEntryEx;
                    // typeGood starts at -1. The sale overload of Pack keeps -1 and returns an
                    // empty string when no kind of good matches.
                    var typeGood = -1;
                    string extPack;
                    // Sales store the full sale parameters for each kind of good. Other regimes
                    // store only a ReturnParameter, with the entry's own Typegood as the code.
                    if (printcheck.Regime == Check.Regimes.Sell)
                    {
                        extPack = Pack(good, discountCard, out typeGood);
                    } else
                    {
                        extPack = Pack(good, out typeGood);
                    }
                    // Each detail row is one unit with the signed price, so a returned entry
                    // priced 200 is stored at -200. Its CardCode column is what Unpack uses later
                    // to find the card of a closing entry.
                    var checkDetail = new ClassCheckDetail
                    {
                        CheckId = checkid,
                        Name = good.Text,
                        Count = 1,
                        Price = good.Price * z,
                        ExtendedData = extPack,
                        TypeGood = typeGood,
                        CardCode = good.CardCode
                    };
                    int idDetail = Insert(checkDetail);

                    // The new detail id is written back into the entry. WriteReturnCheckDetail
                    // reads it to link a return to the sold row.
                    good.CheckDetailId = idDetail;

                }

            }

            // Returns the header's CheckId. The detail ids are available only through each entry's
            // CheckDetailId.
            return checkid;
        }

        /// <summary>
        /// Базовая распаковка
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="param"></param>
        private void AllUnPack(GoodsEntryEx goods, StockParameter param)
        {
            // Restores the fields every StockParameter carries, mirroring AllPack. CardId 0 means
            // no card; any other value loads the card by key through StockDataAccess.
            goods.Card = param.CardId == 0
                             ? null
                             : StockDataAccess<Card, CardAccessor>.CreateInstance().SelectByKey(param.CardId);
            // Discount, bonus and debt values are copied back as stored. AllPack writes the same
            // set, so a field added on one side must be added on the other to survive a save and
            // reload.
            goods.Discount = param.Discount;
            goods.BonusAmount = param.BonusAmount;
            goods.BonusAmountToAdd = param.BonusAmountToAdd;
            goods.CanPayBonus = param.CanPayBonus;
            goods.CanAddBonus = param.CanAddBonus;
            goods.Debt = param.Debt;

            goods.SellDateTime = param.SelldateTime;
        }

        /// <summary>
        /// Распаковка
        /// </summary>
        /// <param name="checkex"></param>
        /// <param name="cashdesk"></param>
        /// <param name="returnGoods"></param>
        /// <returns></returns>
        public GoodsEntryEx Unpack(ClassCheckEx checkex, CashDesk cashdesk, bool returnGoods = false)
        {
            // returnGoods chooses between the sale layouts, where TypeGood picks the parameter
            // type, and the single ReturnParameter layout written by the return overload of Pack.
            if (!returnGoods)
            {

                // goods stays null when TypeGood matches none of the branches below, and that null
                // is returned.
                GoodsEntryEx goods = null;
                //Список  абонементов
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.AbonementTypeStock)
                {
                    AbonementTypeStockParameter param;
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(AbonementTypeStockParameter));
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (AbonementTypeStockParameter)serializer.Deserialize(stream);
                    }
                    // The stored price already has the discount taken off, so the discount is
                    // added back. A detail priced 900 with Discount 100 becomes an entry priced
                    // 1000.
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    AllUnPack(goods, param);
                    // The stock is taken from the cash desk's AccountStocks by the saved category
                    // id, and the first match is used. If nothing matches, an exception naming the
                    // detail is thrown.
                    var accountstocks =
                        cashdesk.AccountStocks.OfType<AccountStock>().Where(stock => stock.StockCategory.Id == param.IdCategory);
                    if (accountstocks.Count() == 0)
                    {
                        throw new Exception("Отсутствует Accountstock - " + checkex.Name);
                    }
                    goods.Good = accountstocks.First();
                    goods.AmountMinutes = param.AmountMinutes;
                    // When the good needs schedules, the saved TimeIntervalId is looked up in the
                    // good's schedule and wrapped in a single TimingSchedule. The good must
                    // implement ITimePattern; otherwise the as-cast gives null and the chain
                    // fails.
                    if (goods.SchedulesNeeded)
                    {
                        var timingInterval = (goods.Good as ITimePattern).TimePattern.Schedule.TimingIntervals.Where(a => a.Id == param.TimeIntervalId).ToList();
                        if (timingInterval.Count() == 0)
                        {
                            throw new Exception("Отсутствует интервал расписания - " + checkex.Name);
                        }
                        var tim = timingInterval.First();
                        List<TimingSchedule> timingSchedules = null;
                        if (tim != null)
                        {
                            timingSchedules = new List<TimingSchedule>();
                            var timS = Stock.CreateInstance<TimingSchedule>();
                            timS.Interval = tim;
                            timingSchedules.Add(timS);
                        }

                        goods.Schedules = timingSchedules;
                    }

                }
                //Деньги
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Money || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ResetAccount) //Деньги
                {
                    // Money and ResetAccount both use MoneyParameter and the cash desk's first
                    // Money stock. A stored Money code becomes Typegood Simple again and the other
                    // code stays ResetAccount, because the sale Pack stores these two under
                    // different codes.
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(MoneyParameter));
                    MoneyParameter param;
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (MoneyParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    AllUnPack(goods, param);
                    goods.Good = cashdesk.FindFirst<Money>();
                    goods.Typegood = checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Money ?  GoodsEntryEx.TypeGood.Simple : GoodsEntryEx.TypeGood.ResetAccount;
                }

                //Список  счетчиков
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.CountTicketTypeStock)
                {
                    // Counter branch: the same steps as the abonement branch, except that
                    // AmountMinutes is not restored.
                    CountTicketTypeStockParameter param;
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(CountTicketTypeStockParameter));
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (CountTicketTypeStockParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);                   
                    AllUnPack(goods, param);
                    var accountstocks =
                        cashdesk.AccountStocks.OfType<AccountStock>().Where(stock => stock.StockCategory.Id == param.IdCategory);
                    if (accountstocks.Count() == 0)
                        throw new Exception("Отсутствует Accountstock - " + checkex.Name);
                    goods.Good = accountstocks.First();
                    if (goods.SchedulesNeeded)
                    {
                        var timingInterval = (goods.Good as ITimePattern).TimePattern.Schedule.TimingIntervals.Where(a => a.Id == param.TimeIntervalId).ToList();
                        if (timingInterval.Count() == 0)
                            throw new Exception("Отсутствует интервал расписания - " + checkex.Name);
                        var tim = timingInterval.First();
                        List<TimingSchedule> timingSchedules = null;
                        if (tim != null)
                        {
                            timingSchedules = new List<TimingSchedule>();
                            var timS = Stock.CreateInstance<TimingSchedule>();
                            timS.Interval = tim;
                            timingSchedules.Add(timS);
                        }
                        goods.Schedules = timingSchedules;
                    }
                }
                //Список  пополнений
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.CountGoods)
                {
                    // Top-up branch: only the category is restored, and schedules are not
                    // involved.
                    CountGoodsParameter param;
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(CountGoodsParameter));
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (CountGoodsParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    AllUnPack(goods, param);
                    var accountstocks =
                        cashdesk.AccountStocks.OfType<AccountStock>().Where(stock => stock.StockCategory.Id == param.IdCategory);
                    if (accountstocks.Count() == 0)
                        throw new Exception("Отсутствует Accountstock - " + checkex.Name);
                    goods.Good = accountstocks.First();
                }

                //Карта 
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.OpenPledge || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Pledge
                    || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.OpenSell || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Sell)
                {
                    // The four card kinds share CardParameter, and each stored code maps back to
                    // the matching Typegood value.
                    CardParameter param;
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(CardParameter));
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (CardParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    AllUnPack(goods, param);
                    goods.Good = cashdesk.FindFirst<Money>();
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Pledge)
                        goods.Typegood = GoodsEntryEx.TypeGood.Pledge;
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Sell)
                        goods.Typegood = GoodsEntryEx.TypeGood.Sell;
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.OpenPledge)
                        goods.Typegood = GoodsEntryEx.TypeGood.OpenPledge;
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.OpenSell)
                        goods.Typegood = GoodsEntryEx.TypeGood.OpenSell;
                    // The card is looked up by its saved code. If no stored card has that code, a
                    // new Card is built with the code and the saved media type, so re-posting can
                    // still produce a card entry.
                    Card card = null;
                    if (!string.IsNullOrEmpty(param.CodeCard))
                    {
                        using (var db = new DbManager())
                        {
                            var cardAccessor =
                                DataAccessor<Card, CardAccessor>.CreateInstance(db);
                            var cardmediaType = DataAccessor<CardMediaType, CardMediaTypeAccessor>.CreateInstance(db);
                            card = cardAccessor.SelectByCode(param.CodeCard);
                            if (card == null)
                            {
                                card = Card.CreateInstance(param.CodeCard);
                                card.MediaType = cardmediaType.SelectByKey(param.IdMediaType);
                            }
                        }
                    }
                    // This replaces the card AllUnPack loaded from CardId: the code takes
                    // precedence, and an empty CodeCard leaves Card null.
                    goods.Card = card;
                    Card firstCard = null;
                    // An id of 0 means none for FirstCardId, ClientId and ClientPledgeId, matching
                    // the 0 that Pack writes for a missing object. Each lookup opens its own
                    // DbManager.
                    if (param.FirstCardId != 0)
                    {
                        using (var db = new DbManager())
                        {
                            var cardAccessor =
                                DataAccessor<Card, CardAccessor>.CreateInstance(db);
                            firstCard = cardAccessor.SelectByKey(param.FirstCardId);
                        }
                    }
                    goods.FirstCard = firstCard;
                    if (param.ClientId != 0)
                    {
                        using (var db = new DbManager())
                        {
                            var sAccessor =
                                DataAccessor<SuperAccount, SuperAccountAccessor>.CreateInstance(db);
                            // The buyer is set through SetSuperAccount, while the pledge payer
                            // below is assigned directly to CLIENTPledge.
                            goods.SetSuperAccount(sAccessor.SelectByKey(param.ClientId));
                        }
                    }
                    if (param.ClientPledgeId != 0)
                    {
                        using (var db = new DbManager())
                        {
                            var sAccessor =
                                DataAccessor<SuperAccount, SuperAccountAccessor>.CreateInstance(db);
                            goods.CLIENTPledge = sAccessor.SelectByKey(param.ClientPledgeId);
                        }
                    }
                    // The display name is applied only when a card was found or created. Comment
                    // and DopInfo are copied as stored.
                    if (goods.Card != null)
                        goods.Card.Name = param.CardName;
                    goods.Comment = param.Comment;
                    goods.PersInfo = param.DopInfo;
                }
                //Новые карты - нельзя перепровести
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ResourceCount)//Инвентарь
                    throw new Exception("Чек с продажей ресурсов перепровести нельзя");
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Locker)//Шкаф
                    throw new Exception("Чек с продажей шкафчиков перепровести нельзя");

                //Закрытие счета
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.Close)
                {
                    // Account closing adds the discount back to the price like the other kinds.
                    // AllUnPack is not called, so only price, the Money good, the type and the
                    // card are set here.
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(StockParameter));
                    StockParameter param;
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (StockParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    goods.Good = cashdesk.FindFirst<Money>();
                    goods.Typegood = GoodsEntryEx.TypeGood.Close;
                    Card card = null;
                    // The card comes from the detail's CardCode column, not from the XML. A
                    // missing card throws before the balance check.
                    using (var db = new DbManager())
                    {
                        var cardAccessor =
                            DataAccessor<Card, CardAccessor>.CreateInstance(db);
                        card = cardAccessor.SelectByCode(checkex.CardCode);
                    }
                    if (card == null)
                        throw new Exception("Нет карты");
                    goods.Card = card;
                    // CheckAccount throws unless the card's current balance still matches the
                    // check and the owner has no open paid-zone visit.
                    CheckAccount(card, checkex);
                }




                //Платные зоны
                if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneInput || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneOutput || checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneOutputReal)    //Платные зоны
                {
                    // Paid-zone kinds use ZoneParameter, restore DT and load the zone by ZoneId
                    // through StockDataAccess.
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(ZoneParameter));
                    ZoneParameter param;
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                    {
                        stream.Position = 0;
                        param = (ZoneParameter)serializer.Deserialize(stream);
                    }
                    goods = new GoodsEntryEx(checkex.Name, checkex.Price + param.Discount);
                    AllUnPack(goods, param);
                    goods.Good = cashdesk.FindFirst<Money>();
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneInput)
                        goods.Typegood = GoodsEntryEx.TypeGood.ZoneInput;
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneOutput)
                        goods.Typegood = GoodsEntryEx.TypeGood.ZoneOutput;
                    if (checkex.TypeGood == (int)GoodsEntryEx.TypeGood.ZoneOutputReal)
                        goods.Typegood = GoodsEntryEx.TypeGood.ZoneOutputReal;
                    goods.DT = param.DT;
                    using (var db = new DbManager())
                    {
                        goods.Zone = StockDataAccess<PaidZone, PaidZoneAccessor>.CreateInstance().SelectByKey(param.ZoneId);
                    }

                }
                // Returned for every sale kind that did not throw, and also as null when no branch
                // matched.
                return goods;
            } else
            {
                // Return layout: the price is taken as an absolute value, so a stored -200 and a
                // stored 200 both give 200. InKlenta stores return prices with the sign flipped.
                ReturnParameter param;
                GoodsEntryEx good = null;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(ReturnParameter));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(checkex.GoodsExtendedData)))
                {
                    stream.Position = 0;
                    param = (ReturnParameter)serializer.Deserialize(stream);
                }
                good = new GoodsEntryEx(checkex.Name, (checkex.Price < 0 ? -checkex.Price : checkex.Price));
                // A return needs a client card. CardId 0, which the return Pack writes when the
                // entry had no card, throws here.
                if (param.CardId == 0)
                {
                    throw new Exception("Не задана карта Клиента");
                }
                good.Card = StockDataAccess<Card, CardAccessor>.CreateInstance().SelectByKey(param.CardId);
                // A positive IdAccountStock selects that stock from the card owner's
                // AccountStocks, but only while it is still active. The return Pack writes -1 for
                // Money goods, and any value not above 0 uses the cash desk's first Money stock
                // instead.
                if (param.IdAccountStock > 0)
                {
                    var accountstocks =
                        good.Card.Owner.AccountStocks.OfType<AccountStock>().Where(
                            stock => stock.IsActive && stock != null && stock.Id == param.IdAccountStock);
                    // No match means the stock is gone or no longer active, so the detail cannot
                    // be used again.
                    if (accountstocks.Count() == 0)
                        throw new Exception("Отсутствует, либо уже возвращен, товар - " + checkex.Name);
                    good.Good = accountstocks.First();
                } else
                {
                    good.Good = cashdesk.FindFirst<Money>();
                }
                // The stored code is cast straight back to Typegood, because the return Pack wrote
                // (int)Typegood unchanged.
                good.Typegood = (GoodsEntryEx.TypeGood)checkex.TypeGood;
                // Closing entries in a return get the same balance check as closing sales.
                if (good.Typegood==GoodsEntryEx.TypeGood.Close)
                    CheckAccount(good.Card, checkex);
                good.ToAccount = param.ToAcount;
                // CLIENTId 0 leaves CLIENT unset.
                if (param.CLIENTId != 0)
                {
                    good.CLIENT = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(param.CLIENTId);
                }
                return good;
            }
        }


        /// <summary>
        /// Проверка правильности закрытия счета
        /// </summary>
        /// <param name="c"></param>
        /// <param name="checkex"></param>
        public void CheckAccount(Card c, ClassCheckEx checkex)
        {
            // Checks, in this order, the balance from the In_Account handler, that the card
            // belongs to an operable owner, that no paid-zone visit is open, and that the balance
            // matches the check. Example: a balance of 250 passes only for a check whose Summa is
            // -250.
            decimal summ;
            try
            {
                // The balance comes from the event handler. With several handlers attached, only
                // the last result is used; with none, the call throws. Any exception is rethrown
                // as a plain Exception that carries only the message.
                summ = In_Account(c);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            //Карта должна принадлежать клиенту
            if (c.IsNotCommitted || !c.Owner.IsOperatable)
                throw new Exception("Карта не принадлежит Клиенту");
            //Клиент не находится в платной зоне
            var zoneVisit =c.Owner.FindAll<PaidZoneVisit>().Where(v=>v.Amount>0).FirstOrDefault();
            // Any PaidZoneVisit of the owner with Amount above 0 blocks closing.
            if (zoneVisit != null)
                throw new Exception("Нельзя закрыть счет не выйдя из платной зоны");
            //Проверим  на совпадение сумм с проведенным чеком
            if (summ != -checkex.Summa)
                throw new Exception("Нельзя провести чек- сумма на счете изменилась");
            
        }


        /// <summary>
        /// Изменение статуса у уже записанного чека
        /// </summary>
        /// <param name="numberKass"></param>
        /// <param name="smena"></param>
        /// <param name="ncheck"></param>
        /// <param name="newstatus"></param>
        /// <param name="oldstatus"></param>
        public void ChangeStatus(int numberKass, int smena, int ncheck, int newstatus, int oldstatus)
        {
            // Updates only a header with the given register, shift and number whose Status still
            // equals oldstatus. Once the status has moved, a second call with the same oldstatus
            // changes nothing.
            using (var db = new DbManager())
            {
                db.GetTable<ClassCheck>()
                    .Where(
                        check => check.Status == oldstatus && check.Cassa == numberKass && check.Smena == smena && check.Nomer == ncheck)
                    .Set(x => x.Status, newstatus).Update();

            }

        }


        /// <summary>
        /// Базовя упаковка
        /// </summary>
        /// <param name="good"></param>
        /// <param name="param"></param>
        /// <param name="discountCard"></param>
        private void AllPack(GoodsEntryEx good, StockParameter param, Card discountCard)
        {
            // Copies the common sale fields into the parameter object; AllUnPack reads the same
            // fields back. CardId 0 stands for no card.
            param.SelldateTime = good.SellDateTime;
            param.Discount = good.Discount;
            param.CardId = good.Card != null ? good.Card.Id : 0;
            param.BonusAmountToAdd = good.BonusAmountToAdd;
            param.BonusAmount = good.BonusAmount;
            param.CanPayBonus = good.CanPayBonus;
            param.CanAddBonus = good.CanAddBonus;
            param.Debt = good.Debt;
        }

        /// <summary>
        /// Упаковка для возвратов
        /// </summary>
        /// <param name="good"></param>
        /// <param name="typeGood"></param>
        /// <returns></returns>
        private string Pack(GoodsEntryEx good, out int typeGood)
        {
            // The return layout stores ids only: card, client (0 if none), the return-to-account
            // flag and the stock id to hand back.
            var param = new ReturnParameter();
            param.ToAcount = good.ToAccount;
            param.CLIENTId = good.CLIENT == null ? 0 : good.CLIENT.Id;
            param.CardId = good.Card != null ? good.Card.Id : 0;
            param.IdAccountStock = good.Good.Id;
            // Money goods have no stock to return, so -1 is stored. Unpack's return branch treats
            // any value not above 0 as the cash desk's Money stock.
            if (good.Good.StockType == StockName.Money)
            {
                param.IdAccountStock = -1;
            }

            // The code is the entry's own Typegood, unlike the sale overload, which stores fixed
            // numbers for some kinds.
            typeGood = (int)good.Typegood;
            var serializer = XmlSerializerHelper.GetSerializer(typeof(ReturnParameter));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, param);

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Упаковка для продаж
        /// </summary>
        /// <param name="good"></param>
        /// <param name="discountCard"></param>
        /// <param name="typeGood"></param>
        /// <returns></returns>
        private string Pack(GoodsEntryEx good, Card discountCard, out int typeGood)
        {
            // Picks the parameter type from Typegood and stock type, testing the cases in this
            // order; the first match returns. With no match, typeGood stays -1 and an empty string
            // is stored.
            typeGood = -1;
            //список абонементов
            if (good.Typegood == GoodsEntryEx.TypeGood.Simple && good.Good.StockType == StockName.AbonementType)
            {
                // Abonement stock sold as Simple stores the category, the minutes and the first
                // schedule's interval id. Unpack picks its branch by comparing the stored code
                // with GoodsEntryEx.TypeGood values, so the literal 10 and that comparison must
                // agree.
                AbonementTypeStockParameter param = new AbonementTypeStockParameter();
                AllPack(good, param, discountCard);
                typeGood = 10;
                var tgood = good.Good;
                param.IdCategory = tgood.StockCategory.Id;
                param.AmountMinutes = good.AmountMinutes;
                if (good.Schedules != null)
                {
                    // Only the first schedule is kept, and Unpack rebuilds a single TimingSchedule
                    // from this id. Without schedules, TimeIntervalId stays 0.
                    param.TimeIntervalId = good.Schedules[0].Interval.Id;
                }
                var serializer = XmlSerializerHelper.GetSerializer(typeof(AbonementTypeStockParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            //Деньги
            if (good.Typegood == GoodsEntryEx.TypeGood.Simple | good.Typegood == GoodsEntryEx.TypeGood.ResetAccount)  //Деньги
            {
                // Simple and ResetAccount entries are stored here only when the stock is Money;
                // other Simple stock goes on to the later checks. Simple money is stored as 15 and
                // ResetAccount money as 6.
                if (good.Good.StockType == StockName.Money)
                {
                    typeGood = good.Typegood == GoodsEntryEx.TypeGood.Simple ? 15 : 6;
                    MoneyParameter param = new MoneyParameter();
                    AllPack(good, param, discountCard);
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(MoneyParameter));
                    using (var stream = new MemoryStream())
                    {
                        serializer.Serialize(stream, param);

                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                }
            }
            //Список  счетчиков
            if (good.Typegood == GoodsEntryEx.TypeGood.Simple && good.Good.StockType == StockName.CounterType)
            {
                // Counter stock uses the abonement layout without minutes and is stored as 11.
                CountTicketTypeStockParameter param = new CountTicketTypeStockParameter();
                AllPack(good, param, discountCard);
                typeGood = 11;
                var tgood = good.Good;
                param.IdCategory = tgood.StockCategory.Id;
                if (good.Schedules != null)
                {
                    param.TimeIntervalId = good.Schedules[0].Interval.Id;
                }
                var serializer = XmlSerializerHelper.GetSerializer(typeof(CountTicketTypeStockParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            //Список  пополнений
            if (good.Typegood == GoodsEntryEx.TypeGood.Simple && good.Good.StockType == StockName.RecallType)
            {
                // Top-up stock stores only the category, under code 12.
                CountGoodsParameter param = new CountGoodsParameter();
                AllPack(good, param, discountCard);
                typeGood = 12;
                var tgood = good.Good;
                param.IdCategory = tgood.StockCategory.Id;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(CountGoodsParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            //Карта
            if (good.Typegood == GoodsEntryEx.TypeGood.OpenPledge || good.Typegood == GoodsEntryEx.TypeGood.Pledge || good.Typegood == GoodsEntryEx.TypeGood.OpenSell
                || good.Typegood == GoodsEntryEx.TypeGood.Sell)
            {
                // Card kinds store their own enum value as the code, along with the card code, the
                // ids of the first card, buyer and pledge payer (0 when absent), and the card
                // details.
                CardParameter param = new CardParameter();
                AllPack(good, param, discountCard);
                if (good.Typegood == GoodsEntryEx.TypeGood.OpenPledge)
                    typeGood = (int)GoodsEntryEx.TypeGood.OpenPledge;
                if (good.Typegood == GoodsEntryEx.TypeGood.OpenSell)
                    typeGood = (int)GoodsEntryEx.TypeGood.OpenSell;
                if (good.Typegood == GoodsEntryEx.TypeGood.Pledge)
                    typeGood = (int)GoodsEntryEx.TypeGood.Pledge;
                if (good.Typegood == GoodsEntryEx.TypeGood.Sell)
                    typeGood = (int)GoodsEntryEx.TypeGood.Sell;
                // CodeCard comes from the entry's CardCode, not from Card. Unpack uses it to find
                // or recreate the card.
                param.CodeCard = good.CardCode;
                param.FirstCardId = good.FirstCard == null ? 0 : good.FirstCard.Id;
                param.ClientId = good.Client == null ? 0 : good.Client.Id;
                param.ClientPledgeId = good.CLIENTPledge == null ? 0 : good.CLIENTPledge.Id;
                param.CardName = good.Card == null ? string.Empty : good.Card.Name;
                // IdMediaType is -1 when there is no card. A card that is present needs a
                // MediaType, because its Id is read without a check.
                param.IdMediaType = good.Card == null ? -1 : good.Card.MediaType.Id;
                param.Comment = good.Comment;
                param.DopInfo = good.PersInfo;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(CardParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            //Новые карты по ресурсы и шкафы
            if (good.Typegood == GoodsEntryEx.TypeGood.Simple &&
                (good.Good.StockType == StockName.ResourceType ||
                 good.Good.StockType == StockName.LockerType))
            {
                // Resource and locker stock store only the common fields, under codes 13 and 14.
                // Unpack refuses to rebuild these.
                StockParameter param = new StockParameter();
                AllPack(good, param, discountCard);
                if (good.Good.StockType == StockName.ResourceType)
                    typeGood = 13;
                if (good.Good.StockType == StockName.LockerType)
                    typeGood = 14;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(StockParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            //Закрытие счета
            if (good.Typegood == GoodsEntryEx.TypeGood.Close)  
            {
                // Account closing stores the common fields under code 3. Unpack later takes the
                // card from the detail's CardCode column, not from these fields.
                StockParameter param = new StockParameter();
                AllPack(good, param, discountCard);
                typeGood = 3;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(StockParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            //Платные зоны
            if (good.Typegood == GoodsEntryEx.TypeGood.ZoneOutput || good.Typegood == GoodsEntryEx.TypeGood.ZoneOutputReal
                || good.Typegood == GoodsEntryEx.TypeGood.ZoneInput)
            {
                // Zone output, real output and input are stored as 8, 9 and 7. The layout also
                // holds DT and the zone id, which is 0 when there is no zone.
                if (good.Typegood == GoodsEntryEx.TypeGood.ZoneOutput)
                    typeGood = 8;
                if (good.Typegood == GoodsEntryEx.TypeGood.ZoneOutputReal)
                    typeGood = 9;
                if (good.Typegood == GoodsEntryEx.TypeGood.ZoneInput)
                    typeGood = 7;
                ZoneParameter param = new ZoneParameter();
                AllPack(good, param, discountCard);
                param.DT = good.DT;
                param.ZoneId = (good.Zone != null) ? good.Zone.Id : 0;
                var serializer = XmlSerializerHelper.GetSerializer(typeof(ZoneParameter));
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, param);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            // Reached when no layout applies; the detail then gets empty ExtendedData and TypeGood
            // -1.
            return string.Empty;
        }

        /// <summary>
        /// Параметры для возврата
        /// </summary>
        public class ReturnParameter
        {
            /// <summary>
            /// ID карты
            /// </summary>
            public int CardId;

            /// <summary>
            /// ID Cупер аккаунта
            /// </summary>
            public int CLIENTId;

            /// <summary>
            /// Признак возврата денег на счет
            /// </summary>
            public bool ToAcount;

            /// <summary>
            /// ID возвращаемого AccountStock
            /// </summary>
            public int IdAccountStock;
        }

        /// <summary>
        /// Специфические параметры распаковки чека устройства продаж для счетов(закрытие и по продажам)
        /// </summary>
        public class CheckExtendedData
        {
            /// <summary>
            /// Оригинальное время чека
            /// </summary>
            public DateTime? TimeCheck;

            /// <summary>
            /// Id Скидки из БД
            /// </summary>
            public int DiscountId;

            /// <summary>
            /// Id правила скидки
            /// </summary>
            public int RuleDiscountId;

            /// <summary>
            /// Признак "В долг"
            /// </summary>
            public bool Debt;

            /// <summary>
            /// Super-account sums reduced from SuperAccountSumm; left null when InKlenta gets no
            /// list or an empty one.
            /// </summary>
            public List<SuperAccountSummEx> ListSa;
        }


        /// <summary>
        /// A plain pair of super-account id and sum, so CheckExtendedData serializes without the
        /// account object itself.
        /// </summary>
        public class SuperAccountSummEx
        {
            public int SuperAccountId;
            public decimal Summa;
        }

        /// <summary>
        /// Extended data for headers that are not sales; it holds only the check time.
        /// </summary>
        public class ReturnCheckExtendedData
        {
            public DateTime? TimeCheck;
        }

        /// <summary>
        /// Параметры для продажи
        /// </summary>
        public class StockParameter
        {
            /// <summary>
            /// XmlSerializer uses the public field names as element names in the stored
            /// ExtendedData. Renaming a field here or in a derived class makes existing rows load
            /// without that value.
            /// </summary>
            public DateTime? SelldateTime; //Время продажи
            /// <summary>
            /// Kept apart because the detail price is stored after discount; Unpack adds this back
            /// to rebuild the entry price.
            /// </summary>
            public decimal Discount; //Сумм скидки
            /// <summary>
            /// 0 means the entry had no card.
            /// </summary>
            public int CardId; //Карты
            public decimal BonusAmountToAdd; //количество начисляемых бонусов
            public decimal BonusAmount;       //сумма оплачиваемая бонусами
            public bool CanAddBonus;   //Начислять бонусы на счет или нет
            public bool CanPayBonus;   //Счет  может, не может оплачивть бонусами
            public bool Debt;             //Признак "В долг"
        }

        /// <summary>
        /// Параметры для продажи абонемента
        /// </summary>
        public class AbonementTypeStockParameter : StockParameter
        {
            public decimal AmountMinutes; // количество минут

            /// <summary>
            /// Interval id of the first schedule, or 0 when the entry had none.
            /// </summary>
            public int TimeIntervalId; //Интервал
            public int IdCategory; //Категория AccountStock
            public List<TimingSchedule> Schedules;     //Расписания
        }

        /// <summary>
        /// Adds no fields. Having its own type gives money details their own XML root element,
        /// which Unpack deserializes with the matching type.
        /// </summary>
        public class MoneyParameter : StockParameter  //Деньги
        {
        }

        /// <summary>
        /// Параметры продажи  счетчика
        /// </summary>
        public class CountTicketTypeStockParameter : StockParameter
        {

            public int TimeIntervalId; //Интервал
            public int IdCategory; //Категория AccountStock
            public List<TimingSchedule> Schedules; //Расписания
        }
        /// <summary>
        /// Параметры продажи  пополнения
        /// </summary>
        public class CountGoodsParameter : StockParameter
        {
            public int IdCategory; //Категория AccountStock
        }

        /// <summary>
        /// Параметры продажи  платной зоны
        /// </summary>
        public class ZoneParameter : StockParameter
        {
            public DateTime  DT; //Интервал
            /// <summary>
            /// 0 when the entry had no zone.
            /// </summary>
            public int ZoneId; //Зона
        }

        /// <summary>
        /// Параметры продажи  карты
        /// </summary>
        [XmlIncludeAbstract(typeof (PersonalInfo))]
        public class CardParameter : StockParameter
        {
            /// <summary>
            /// Unpack looks the card up by this code, or creates a new card with it when none is
            /// found.
            /// </summary>
            public string CodeCard; //Код карты
            public int FirstCardId; //Карта из которой создается карта
            public int ClientId; //Клиент - покупатель
            public int ClientPledgeId; //ClientId- залогопладатель
            public string CardName; //Отображаемое имя
            /// <summary>
            /// -1 when the entry had no card.
            /// </summary>
            public int IdMediaType; // тип карт
            public string Comment; //Комментарий
            /// <summary>
            /// Дополнительная информация по карте
            /// </summary>
            [MemberMapper(typeof(SerializationMapper))]
            public PersonalInfo DopInfo;
        }
        /// <summary>
        /// Запись оплаты в очередь трансзакций
        /// </summary>
        /// <param name="stateCurrency"></param>
        /// <param name="listCheck"></param>
        /// <param name="to"></param>
        public static void WriteTransaction(StateCheckPayType stateCurrency, List<Check> listCheck, bool to)
        {
            // Only the in-memory StateTransaction object is changed here. The database writes
            // below touch CheckPay columns only.
            if (stateCurrency.StateTransaction != null)
            {
                // The transaction is marked Done only when to is false. The update below writes
                // the reference number only when StateTransaction is set.
                if (!to)
                {
                    stateCurrency.StateTransaction.Status = (int)TransactionStatus.Done;
                }
            }
            using (var db = new DbManager())
            {
                // For every check in the list, the payment row with the bank pay type gets
                // TransactionString in ExtendedData. Rows of other pay types are left as they are.
                listCheck.ForEach(
                    _ =>
                    {
                        var upd = db.GetTable<CheckPay>()
                            .Where(
                                pay => pay.CheckId == _.CheckId && pay.CheckPayTypeId == stateCurrency.ChekPaytypeBank.CheckPayType.CheckPayTypeId)
                            .Set(x => x.ExtendedData, stateCurrency.TransactionString);
                        if (stateCurrency.StateTransaction != null)
                            upd = upd.Set(x => x.ReferenceNo, stateCurrency.StateTransaction.TransactionId);
                        // Each check's update runs inside the one DbManager opened above. A check
                        // without a matching payment row updates nothing.
                        upd.Update();
                    });
                
            }
        }

        /// <summary>
        /// Валюты - запись в БД
        /// </summary>
        /// <param name="printcheck"></param>
        /// <param name="idCheck"></param>
        /// <param name="check"></param>
        /// <param name="sell"></param>
        public void InsertCurrency(Check printcheck, int idCheck, ClassCheck check, bool sell)
        {
            // The four slots hold the header's cash, cashless, account and bonus columns, which
            // already carry the sign.
            decimal[] payValue = new decimal[4];
            payValue[0] = check.Nal;
            payValue[1] = check.Beznal;
            payValue[2] = check.Chet;
            payValue[3] = check.Bonus;
            var z = sell ? 1 : -1;
            using (var db = new DbManager())
            {
                // This loop writes only cash and cashless, as pay types 1 and 2 (index plus 1),
                // and only when non-zero. Account and bonus get their own rows below because they
                // need payer ids.
                for (int i = 0; i < 2; i++)
                {
                    if (payValue[i] != 0)
                    {
                        var pay = new CheckPay();
                        pay.CheckId = idCheck;
                        pay.Amount = payValue[i];
                        pay.CheckPayTypeId = i + 1;
                        Insert(pay);
                    }
                }

                //1-й вариант - оплата одной картой
                if (check.Chet != 0)
                {
                    // With one payer card, the card owner gets one account row for the account
                    // payment minus what the super accounts pay. Example: an account payment of
                    // 1000 with ListSA sums of 300 and 100 gives an owner row of 600 and two more
                    // rows of 300 and 100, all negated on a return.
                    if (printcheck.PayerCard != null)
                    {
                        // The amount is taken from the check again rather than from the signed
                        // header column, so z is applied here.
                        var amount = printcheck.GetPaySum(PayerType.Account);
                        if (printcheck.ListSA != null) amount -= printcheck.ListSA.Sum(_s => _s.Summa);
                        var payc = new CheckPay();
                        payc.CheckId = idCheck;
                        payc.Amount = z*amount;
                        payc.CheckPayTypeId = 3;
                        payc.PayerClientId = printcheck.PayerCard.Owner.Id;
                        Insert(payc);
                    }
                        //2-й вариант - оплата несколькими картами с погашением задолженности при возвратах по чужим картам
                    else
                    {
                        // Without a payer card, each entry becomes its own account row with its
                        // price and its card owner as payer, or 0 when the entry has no card.
                        // Entries must be GoodsEntryEx for the payer cast.
                        foreach (var goodt in printcheck)
                        {
                            var pay = new CheckPay
                                          {
                                              CheckId = idCheck,
                                              Amount = z*((GoodsEntry) goodt).Price,
                                              CheckPayTypeId = 3,
                                              PayerClientId =
                                                  ((GoodsEntryEx) goodt).Card == null
                                                      ? 0
                                                      : ((GoodsEntryEx) goodt).Card.Owner.Id
                                          };
                            Insert(pay);
                        }
                    }
                    //3-й вариант - оплата с верхних счетов
                    if (printcheck.ListSA != null)
                        foreach (var s in printcheck.ListSA)
                        {
                            // Each super account adds a row with its own id as payer. This happens
                            // after either card variant.
                            var pays = new CheckPay
                                           {
                                               CheckId = idCheck,
                                               Amount = z*s.Summa,
                                               CheckPayTypeId = 3,
                                               PayerClientId = s.SA.Id
                                           };
                            Insert(pays);
                        }
                }
                //Оплата бонусами
                if (check.Bonus != 0)
                {
                    // The bonus row uses the header's Bonus, which already carries the sign, so z
                    // is not applied again. The payer is the payer card's owner, or 0 without a
                    // card.
                    var pay = new CheckPay
                                  {
                                      CheckId = idCheck,
                                      Amount = check.Bonus,
                                      CheckPayTypeId = 4,
                                      PayerClientId =
                                          printcheck.PayerCard != null ? printcheck.PayerCard.Owner.Id : 0
                                  };
                    Insert(pay);
                }
            }
            // Extra currency payments get one row each, with their own pay type id and the signed
            // FromAccount.
            var ListDopCurrency = printcheck.ListDopCurrency;
            if (ListDopCurrency != null && ListDopCurrency.Count > 0)
            {
                using (var db = new DbManager())
                {
                    foreach (var stateCheckPayType in ListDopCurrency)
                    {
                        var pay = new CheckPay
                                      {
                                          CheckId = idCheck,
                                          Amount = z*stateCheckPayType.FromAccount,
                                          CheckPayTypeId = stateCheckPayType.ChekPaytypeBank.CheckPayType.CheckPayTypeId
                                      };
                        Insert(pay);
                    }
                }
            }
        }

        /// <summary>
        ///  Запись общей информации по чеку, возвращаетт id чека
        /// </summary>
        /// <param name="check"></param>
        /// <returns></returns>
        public int Insert(ClassCheck check)
        {
            // Inserts the header and reads back its identity. The id is also stored in
            // check.CheckId so later steps can use the same object.
            using (var db = new DbManager())
            {
                // Convert.ToInt32 turns the identity value returned by the provider into an int,
                // and it throws if the value is above Int32.MaxValue.
                var idd = Convert.ToInt32(
                    db.InsertWithIdentity(check)
                    );
                check.CheckId = idd;
                return idd;
            }
        }

        /// <summary>
        /// Запись инфы о товаре в чеке
        /// </summary>
        /// <param name="checkdetail"></param>
        /// <returns></returns>
        public int Insert(ClassCheckDetail checkdetail)
        {
            // Works like the header insert, writing the new id into checkdetail.Id for InKlenta to
            // pass on to the entry.
            using (var db = new DbManager())
            {
                var idd = Convert.ToInt32(
                    db.InsertWithIdentity(checkdetail)
                    );
                checkdetail.Id = idd;
                return idd;
            }
        }

        /// <summary>
        /// Запись инфы о оплатах в чеке
        /// </summary>
        /// <param name="pay"></param>
        private void Insert(CheckPay pay)
        {
            // Payment rows are inserted without reading back an identity, and nothing is written
            // back into pay.
            using (var db = new DbManager())
                db.Insert(pay);
        }

        /// <summary>
        /// Чтение чека
        /// </summary>
        /// <param name="numberKass"></param>
        /// <param name="smena"></param>
        /// <param name="ncheck"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<ClassCheck> ReadCheck(int numberKass, int smena, int ncheck, int status)
        {
            // Filters by register, shift, number and status. The returned headers have only
            // Currency, Nal and Beznal filled; every other field keeps its default. The result
            // also replaces the ListCheck field.
            using (var db = new DbManager())
            {
                ListCheck =
                    db.GetTable<ClassCheck>()
                        .Where(
                            check =>
                            check.Cassa == numberKass && check.Smena == smena && check.Nomer == ncheck && check.Status == status)
                        .Select(
                            x => new ClassCheck()
                                     {
                                         Currency = x.Currency,
                                         Nal = x.Nal,
                                         Beznal = x.Beznal
                                     }
                        )
                        .ToList();
            }
            return ListCheck;

        }


        /// <summary>
        /// Чтение информации по оплатам по чеку
        /// </summary>
        /// <param name="checkId"></param>
        /// <param name="systemPar">Флаг "СИСТЕМНАЯ"- true/false</param>
        /// <returns></returns>
        public static List<PayInfo> ReadCheckPay(int checkId, bool systemPar)
        {
            List<PayInfo> lc1 = null;
            using (var db = new DbManager())
            {
                // An inner join of payments with their pay types, keeping rows whose IsSystem
                // equals systemPar. A payment with an unknown pay type id is left out, and a check
                // without payments gives an empty list.
                lc1 = (from pay in
                           db.GetTable<CheckPay>()
                           join paytype in db.GetTable<CheckPayType>() on 
                                pay.CheckPayTypeId equals paytype.CheckPayTypeId
                           where pay.CheckId == checkId && paytype.IsSystem == systemPar
                           select new PayInfo
                                      {
                                          Name = paytype.Name,
                                          Amount = pay.Amount
                                      }
                           ).ToList();
            }
            return lc1;
        }

        /// <summary>
        /// Чтение информации по оплатам по чеку
        /// </summary>
        /// <param name="checkId"></param>
        /// <returns></returns>
        public static List<PayInfoEx> ReadCheckPayEx(int checkId)
        {
            List<PayInfoEx> lc1 = null;
            using (var db = new DbManager())
            {
                // The same join without the system filter, also returning the flag, the pay type
                // id and the payer. A null PayerClientId becomes 0, the same value InsertCurrency
                // writes when there is no payer.
                lc1 = (from pay in
                           db.GetTable<CheckPay>()
                           join paytype in db.GetTable<CheckPayType>() on
                                pay.CheckPayTypeId equals paytype.CheckPayTypeId
                           where pay.CheckId == checkId
                           select new PayInfoEx
                                      {
                                          Name = paytype.Name,
                                          Amount = pay.Amount,
                                          IsSystem = paytype.IsSystem,
                                          PayerClientId = pay.PayerClientId ?? 0,
                                          CheckPayTypeId = pay.CheckPayTypeId
                                      }
                           ).ToList();
            }
            return lc1;
        }

    }
}
