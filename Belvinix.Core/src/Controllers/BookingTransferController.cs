/*
 * Manages place bookings for scheduled activities at a service point: it prices and pre-reserves
 * places, takes payment for them, returns them, and later exchanges a paid booking for the real
 * facility or paid-zone visit. The pre-decision path prices the booking with
 * ActivityBookingInfoHelper.CalcBookingCost and, when asked to, inserts NotPayed booking records
 * inside a locked database transaction. The sell, return and redeem paths do not write stock
 * movements directly. They open a master transaction on a TransactionStack, add double-sided
 * movements to it and defer booking-status updates as additional database actions. When the caller
 * passes no stack, a new one is created, and GiveoutBookingAfterPreDecide, ReturnBooking and
 * SellFacilityForBooking provide it at the end. A stack supplied by the caller is left for the
 * caller to provide. Booking status goes from NotPayed to Payed, then to PayedReturned on a return
 * or to the status requested on redemption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite.Cashdesk.Internals;
using Belvinix.Core.Controllers.Helpers;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.PlaceBooking;
using BLToolkit.DataAccess;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using Belvinix.Core.MeansOfPay;
using ALVITIA.Common.Caption;
using System.Diagnostics;
using Activity = Belvinix.Core.Data.Model.PlaceBooking.Activity;

namespace Belvinix.Core.Controllers
{
    public partial class BookingTransferController
    {
        /// <summary>
        /// Isolation level for the pre-decision transaction that locks schedules and inserts
        /// booking records.
        /// </summary>
        private const System.Data.IsolationLevel IsolationLevel = System.Data.IsolationLevel.ReadCommitted;

        /// <summary>
        /// Pays for a booking described by a goods entry, using the entry's own price as the amount
        /// moved from the pay-mean stock. It then moves any discount the entry carries. ts may be
        /// replaced by a new stack; stackIsLocal tells the caller whether it must provide that
        /// stack.
        /// </summary>
        public bool DecideBookingSell(ref TransactionStack ts, ServicePoint sp, Data.Access.GoodsEntryEx good,
            DateTime operationTime, Category discountType, AccountStock parentStockOfPayMean,
            out bool stackIsLocal)
        {
            var discountValue = good.Discount;
            var client = good.Client;
            var goodPrice = good.Price;
            // Builds the booking result from the goods entry. Its booking infos drive the
            // per-booking loop in the static overload.
            var abiResult = ActivityBookingInfoResult.Create(good);
            DecideBookingSell(ref ts, sp, client, operationTime, abiResult, false, goodPrice, parentStockOfPayMean, out stackIsLocal);
            // A zero or negative discount adds no discount movement. A positive one is added to
            // the same stack after the sale movements.
            if (discountValue > decimal.Zero)
                DoDiscountMovingTrans(ts, sp, operationTime, discountType, client, discountValue);
            return true;
        }

        /// <summary>
        /// Adds a discount movement of discountValue between the service point's discount stock and
        /// the client, for the given discount category. The result of RegisterDiscountMoving is not
        /// used.
        /// </summary>
        public static void DoDiscountMovingTrans(TransactionStack ts, ServicePoint sp, DateTime operationTime,Category discountType, SuperAccount client, decimal discountValue)
        {
                var discountOnClient = AccountStockHelper.FindAccountStockWithPrimaryProperty<Discount>(client, discountType);
                var currentSpDiscStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<Discount>(sp, discountType);
                // The source kind depends on whether the client already holds a discount stock of
                // this category. With no such stock the source is ClientDiscount; otherwise it is
                // ClientDiscountStock.
                var discountSource = discountOnClient == null
                    ? DiscountSource.ClientDiscount
                    : DiscountSource.ClientDiscountStock;
                var discountMoveResult = DiscountActivity.RegisterDiscountMoving(discountSource,
                    DiscountAssignType.Explicit, CheckRightParam.None, currentSpDiscStock, discountOnClient, sp, null, discountValue,
                    null, null, ts, operationTime, false);
        }

        /// <summary>
        /// Same as the goods-entry overload, but the amount charged is abiResult.GetAmount(), and
        /// the method always reports success.
        /// </summary>
        public bool DecideBookingSell(ref TransactionStack ts, ServicePoint sp, SuperAccount client,
            DateTime operationTime, ActivityBookingInfoResult abiResult,
            AccountStock parentStockOfPayMean,
            out bool stackIsLocal)
        {
            DecideBookingSell(ref ts, sp, client, operationTime, abiResult, false, abiResult.GetAmount(), parentStockOfPayMean, out stackIsLocal);
            return true;
        }

        /// <summary>
        /// Core sale step for every booking info in abiResult. Each booking is re-validated against
        /// fresh database data, and then one master transaction with its movements is added to the
        /// stack for that booking. Nothing is written here except through the stack. abiResult and
        /// parentStockOfPayMean must not be null.
        /// </summary>
        public static void DecideBookingSell(ref TransactionStack ts, ServicePoint sp, SuperAccount client,
            DateTime operationTime, ActivityBookingInfoResult abiResult, bool isOffline,
            decimal payMeanAmount,
            AccountStock parentStockOfPayMean,
            out bool stackIsLocal, ICheckDetailId goods = null)
        {
            Contract.Requires<ArgumentNullException>(abiResult != null, "abiResult");
            Contract.Requires<ArgumentNullException>(parentStockOfPayMean != null, "parentStockOfPayMean");
            // Decided before the stack is created below, so it is true exactly when the caller
            // passed no stack and must provide the one built here.
            stackIsLocal = ts == null;
            using (var db = new DbManager())
            {
                // Each booking gets its own master transaction on the shared stack. With two
                // booking infos, two master transactions and two sets of movements end up on one
                // stack.
                foreach (ActivityBookingInfo abi in abiResult.ActivityBookingInfo)
                {
                    // Schedule and place are reloaded by id so that availability checks see stored
                    // data, not the caller's copies.
                    ActivitySchedule schedule =
                        StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>.CreateInstance()
                            .SelectByKey(db, abi.ActivitySchedule.Id);
                    Place selectedPlace = StockDataAccess<Place, PlaceAccessor>.CreateInstance()
                        .SelectByKey(db, abi.Place.Id);
                    bool canSale = BookingContract.AssertDecideSellBookingParameters(schedule,
                        operationTime, selectedPlace, abi.Quantity);
                    // A pre-booking whose hold time has passed is refused. The check uses the
                    // current time, not operationTime.
                    if (abi.PreBookedTill != null && abi.PreBookedTill.Value < DateTimeExtensions.Now)
                        throw new ControllerException(Resources.PreBookedTill_Expired);
                    // Availability is rechecked with the booking info itself passed in, against
                    // the reloaded place and schedule.
                    if (!PlaceHelper.CanBookPlace(selectedPlace, schedule, abi.Quantity, operationTime, null,
                        abi))
                        throw new ControllerException(Resources
                            .BookingTransferController_PreDecideBookingSell_PlaceCannotBeBooked);

                    // Stock that will receive the paid money for this booking. It hangs under the
                    // client's pay-mean stock.
                    var clientBookingPayMeanStock =
                        BookingTransferHelper.CreateBookingAccountStock(client, abi, parentStockOfPayMean);
                    var category = schedule.Activity.Good;
                    // The client's existing anonymous booking stock for the activity's good, if
                    // any. When none exists, DecideBookingSellTransactions creates it.
                    var сlientAnBookingStock =
                        client.AccountStocks.OfType<AnonimousBookingAccountStock>().FirstOrDefault(
                            a => a.StockCategory.Id == category.Id);
                    // The stack is created lazily inside the loop, so an empty booking list leaves
                    // ts null.
                    if (ts == null)
                        ts = new TransactionStack();
                    // The service point's account is the first party and the client the second,
                    // the same order as in the redeem path.
                    TransactionController.StartMasterTransaction(ts, sp, sp.SuperAccount, client, null,
                        operationTime, false, null, goods);
                    // The status is changed in memory now, and the database update is deferred to
                    // the stack's additional actions, so it is stored together with the movements.
                    abi.BookingStatus = ActivityBookingInfoStatus.Payed;

                    // The lambda captures this abi. Each iteration adds its own update.
                    ts.AdditionalDbActions.Add(audbm =>
                        StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>.CreateInstance().Update(audbm,
                            abi));
                    // Only facility types and paid zones can be sold as bookings. Any other good
                    // category ends the operation below.
                    if (category is FacilityType)
                    {
                        var spStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<Facility>(sp, category);
                        if (spStock == null)
                            throw new TerminateException(MessageHelper.NoFacilityForServivePoint(category.Name, sp.Name), false);
                        // AssertSpRights yields both the service point stock actually used and the
                        // client's matching stock. The client stock may be new.
                        var statusResult = spStock.AssertSpRights((Facility)null, sp, client,
                            CheckRightParam.None);
                        spStock = statusResult.FoundSpStock;
                        var clientStock = statusResult.FoundClientStock;
                        // A client stock that is not yet stored is added as an insert before the
                        // movements that reference it.
                        if (!clientStock.IsCommitted)
                            TransactionController.AddToStack(ts, sp, TransactionType.InsertOrUpdate, clientStock, null,
                                decimal.Zero, operationTime, isOffline);
                        DecideBookingSellTransactions(ref ts, sp, spStock, client, сlientAnBookingStock,
                            clientStock, parentStockOfPayMean,
                            clientBookingPayMeanStock, operationTime, abiResult.PriceStack, abiResult.PriceContext,
                            isOffline, payMeanAmount, abi.Quantity);
                    }
                    else
                    {
                        // Paid zones need both a visit stock and a time stock at the service
                        // point. Only the first of each is taken.
                        var pz = category as PaidZone;
                        if (pz != null)
                        {
                            var pzVisits = pz.GetStocksByCategory<PaidZoneVisit>(sp.AccountStocks);
                            PaidZoneVisit spStock = pzVisits.FirstOrDefault();
                            var pzTimes = pz.GetStocksByCategory<PaidZoneTime>(sp.AccountStocks);
                            PaidZoneTime spTimeStock = pzTimes.FirstOrDefault();
                            // Ends the operation if the service point lacks either the paid-zone
                            // visit stock or the time stock.
                            if (spTimeStock == null || spStock == null)
                                throw new TerminateException("У Т.О. отсутствуют права на платную зону");
                            var statVisitResult = spStock.AssertSpRights(null, sp, client,
                                CheckRightParam.None);
                            spStock = statVisitResult.FoundSpStock;
                            var visitClientStock = statVisitResult.FoundClientStock;
                            if (!visitClientStock.IsCommitted)
                                TransactionController.AddToStack(ts, sp, TransactionType.InsertOrUpdate, visitClientStock, null,
                                decimal.Zero, operationTime, isOffline);
                            // The client time stock is only ensured to exist. The booking
                            // movements below use the visit stocks.
                            var statusTimeResult = spTimeStock.AssertSpRights((PaidZoneTime)null, sp, client,
                                CheckRightParam.None);
                            var timeClientStock = statusTimeResult.FoundClientStock;
                            if (!timeClientStock.IsCommitted)
                                TransactionController.AddToStack(ts, sp, TransactionType.InsertOrUpdate, timeClientStock, null,
                                decimal.Zero, operationTime, isOffline);
                            // The paid-zone path uses the same movement set as the facility path,
                            // with visit stocks in place of facility stocks.
                            DecideBookingSellTransactions(ref ts, sp, spStock, client, сlientAnBookingStock,
                            visitClientStock, parentStockOfPayMean,
                            clientBookingPayMeanStock, operationTime, abiResult.PriceStack, abiResult.PriceContext,
                            isOffline, payMeanAmount, abi.Quantity);
                        }
                        else
                        {
                            // Unsupported good category: the operation ends with the category's
                            // audit name in the message.
                            throw new TerminateException("Неподдерживаемый тип услуги: " + category.GetAuditName());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the money and goods movements for one booking to ts, which must already hold a
        /// master transaction. Example with payMeanAmount 500 and bookingAmount 2: client pay mean
        /// −500, service point pay mean +500 then −500, booking pay-mean stock +500, service point
        /// goods −2, client anonymous booking +2.
        /// </summary>
        public static void DecideBookingSellTransactions(ref TransactionStack ts, ServicePoint sp,
            AccountStock spAccountStock,
            SuperAccount client,
            AnonimousBookingAccountStock сlientAnBookingStock,
            AccountStock clientAccountStock,
            AccountStock clientPayMeanStock,
            BookingAccountStock clientBookingPayMeanStock, DateTime operationTime, PriceStack ps, PriceContext pc,
            bool isOffline, decimal payMeanAmount, decimal bookingAmount)
        {
            // The first booking of a category creates the anonymous booking stock under the
            // client's goods stock and adds it as an insert.
            if (сlientAnBookingStock == null)
            {
                сlientAnBookingStock = Stock.CreateInstance<AnonimousBookingAccountStock>();
                сlientAnBookingStock.Parent = clientAccountStock;
                сlientAnBookingStock.Owner = client;
                TransactionController.AddToStack(ts, sp, TransactionType.InsertOrUpdate, сlientAnBookingStock, null, decimal.Zero,
                        operationTime, isOffline);
            }
            // The service point needs a stock with the same primary property as the client's
            // pay-mean stock, so that money can pass through it.
            var spPayMeanStock =
                AccountStockHelper.FindAccountStockWithSamePrimaryProperty(sp, clientPayMeanStock);
            // If that stock is missing, it is cloned from the client's stock, re-owned by the
            // service point with a zero balance, inserted, and linked to the point through a
            // deferred detail insert.
            if (spPayMeanStock == null)
            {
                spPayMeanStock = clientPayMeanStock.Clone() as AccountStock;
                if (spPayMeanStock == null)
                    throw new NullReferenceException("instance after cloning is null");
                sp.AccountStocks.Add(spPayMeanStock);
                spPayMeanStock.Owner = sp.SuperAccount;
                spPayMeanStock.Amount = decimal.Zero;
                ts.Add(sp, TransactionType.InsertOrUpdate, spPayMeanStock, null, decimal.Zero, operationTime, false, false, null, null);
                ts.AdditionalDbActions.Add(db =>
                    ServicePointDetailAccessor.InsertDetail(db, sp, spPayMeanStock));
            }
            //добавляем транзакции для магазина
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, clientPayMeanStock, spPayMeanStock,
                payMeanAmount, operationTime, false, true, ps, pc);
            // Money passes through the service point: the movement above takes it from the
            // client's pay mean, and this one puts the same amount into the booking pay-mean
            // stock, leaving the point's balance unchanged.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, spPayMeanStock, clientBookingPayMeanStock,
                payMeanAmount, operationTime, false, true, ps, pc);
            // Moves the booked quantity of goods from the service point to the client's anonymous
            // booking stock. No price stack is attached to this movement.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, spAccountStock, сlientAnBookingStock,
                bookingAmount, operationTime, false, true);
        }

        /// <summary>
        /// Посчитать стоимость брони
        /// </summary>
        public ActivityBookingInfoResult CalculateBookingResult(SuperAccount client, ActivityBookingInfo bookingInfo, PayMean payMean, TimeSpan? reserveInterval = null)
        {
            // Prices a single existing booking without touching the database or checking place
            // capacity. Only controller errors turn into a failed result; errors from the
            // parameter assertion just below propagate.
            var operationTime = DateTimeExtensions.Now;
            var schedule = bookingInfo.ActivitySchedule;
            var selectedPlace = bookingInfo.Place;
            var bookingQty = bookingInfo.Quantity;
            BookingContract.AssertDecideSellBookingParameters(schedule, operationTime, selectedPlace,
                    bookingQty);

            ActivityBookingInfoResult result;
            try
            {
                var schedules = new List<ActivitySchedule>();
                schedules.Add(schedule);
                var bookingInfoList = new List<ActivityBookingInfo>();
                bookingInfoList.Add(bookingInfo);
                using (var db = new DbManager())
                {
                    // The place is reloaded by id. Passing bookingInfoList makes the internal
                    // method reuse this booking info instead of creating new ones.
                    result = CalculateBookingResultInternal(db, client, schedule, schedules, operationTime,
                        StockDataAccess<Place, PlaceAccessor>.CreateInstance().SelectByKey(selectedPlace.Id),
                        bookingQty, payMean, reserveInterval, false, false, bookingInfoList);
                }
            }
            catch (ControllerException e)
            {
                // On a controller error a result with null contents is returned, and the error
                // text goes in Message.
                result = ActivityBookingInfoResult.Create(null, null, null, null, null, false, null);
                result.Message = e.Message;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Prices a booking for a place and, by default, stores NotPayed booking infos for it under
        /// a schedule lock. Place capacity is always checked. Controller errors come back as a
        /// result carrying Message.
        /// </summary>
        public ActivityBookingInfoResult PreDecideBookingSell(SuperAccount client, ActivitySchedule schedule,
                DateTime operationTime, Place selectedPlace,
                decimal bookingQty, PayMean payMean, TimeSpan? reserveInterval = null, bool isDbUpdateNeed = true)
        {
            bool canSell = BookingContract.AssertDecideSellBookingParameters(schedule, operationTime, selectedPlace,
                    bookingQty);
            ActivityBookingInfoResult result;
            List<ActivitySchedule> schedules = new List<ActivitySchedule>() { schedule };
            AbonementType abType;
            // For a season abonement the single schedule is replaced by every schedule of its
            // season template. Pricing then uses the template's default schedule.
            bool isSeason = IsSeasonAbonement(payMean, out abType);
            if (isSeason)
            {
                schedule = ProcessSeasonAbonement(abType, ref schedules);
            }
            try
            {
                using (var db = new DbManager())
                {
                    // A new booking info is created for every schedule in the list, so a season
                    // template with 5 schedules yields 5 booking infos.
                    result = CalculateBookingResultInternal(db, client, schedule, schedules, operationTime, selectedPlace,
                        bookingQty, payMean, reserveInterval, isDbUpdateNeed, true);
                }
            }
            catch (ControllerException e)
            {
                // Same failure shape as CalculateBookingResult: empty contents, with the message
                // kept.
                result = ActivityBookingInfoResult.Create(null, null, null, null, null, false, null);
                result.Message = e.Message;
                return result;
            }
            return result;
        }

        /// <summary>
        /// True only for an abonement type linked to a season template. Any other pay mean gives
        /// false, and abType is null.
        /// </summary>
        public static bool IsSeasonAbonement(PayMean payMean, out AbonementType abType)
        {
            abType = payMean as AbonementType;
            // Non-abonement pay means yield false without checking a template.
            return abType != null ? abType.SeasonTemplateId != null : false;
        }

        /// <summary>
        /// Loads every schedule listed in the abonement's season template, replaces the caller's
        /// list with them and returns the schedule marked as default.
        /// </summary>
        private ActivitySchedule ProcessSeasonAbonement(AbonementType abType, ref List<ActivitySchedule> schedules)
        {
            ActivitySchedule defaultSchedule;
            using (var db = new DbManager())
            {
                var scheduleTable =
                    db.GetTable<ActivitySchedule>();
                var templateTable = db.GetTable<SeasonTemplateDetail>();
                // Joins schedules with the template detail rows of this template. IsDefault is
                // kept next to each initialized schedule.
                var
                    schedulesD = scheduleTable.Join(templateTable, s => s.Id, t => t.ActivityScheduleId,
                        (s, t) => new { s, t })
                        .Where(h => h.t.SeasonTemplateId == abType.SeasonTemplateId.Value)
                        .Select(
                            h => new { h.t.IsDefault, Schedule = ActivitySchedule.Init(h.s, h.s.Place, h.s.Activity, true) })
                        .ToList();
                // With several defaults, the first one in query order is chosen.
                var defaultList = schedulesD.FirstOrDefault(a => a.IsDefault);
                if (defaultList == null || schedulesD.Count == 0)
                {
                    // No default means no schedule to price by. The template's name is looked up
                    // for the message, and the operation ends.
                    var templateName =
                         db.GetTable<SeasonTemplate>().Where(_ => _.Id == abType.SeasonTemplateId.Value)
                             .Select(_ => _.Name).First();
                    var sErr = String.Format(Resources.BookingTransferController_PreDecideBookingSell_NoDefaultTemplate,
                        templateName, abType.Name);
                    throw new TerminateException(sErr);
                }
                defaultSchedule = defaultList.Schedule;
                // Replaces the caller's list even if it held a different schedule, so the caller's
                // original schedule is only kept if it is in the template.
                schedules = schedulesD.Select(a => a.Schedule).ToList();
            }
            return defaultSchedule;
        }

        /// <summary>
        /// Shared pricing step. It optionally locks schedules and checks capacity, uses the given
        /// booking infos or creates new ones, prices them via the default schedule, and optionally
        /// inserts them and commits. Every failure after the transaction begins rolls back before
        /// rethrowing.
        /// </summary>
        private static ActivityBookingInfoResult CalculateBookingResultInternal(DbManager db, SuperAccount client, ActivitySchedule defaultSchedule, List<ActivitySchedule> schedules, DateTime operationTime,
                Place selectedPlace,
                decimal bookingQty, PayMean payMean, TimeSpan? reserveInterval, bool isDbUpdateNeed, bool isPlaceQntCheckingNeed,
                List<ActivityBookingInfo> bookingInfos = null)
        {
            ActivityBookingInfoResult res;
            // Supplied booking infos whose schedule is not fully loaded get the stored schedule,
            // since pricing and inserts rely on its data.
            if (bookingInfos != null)
            {
                var ascAccess = StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>.CreateInstance();
                foreach (var abi in bookingInfos.Where(a => a.ActivitySchedule.LoadState != StockLoadState.Loaded))
                {
                    var abS =
                        ascAccess.SelectByKey(db, abi.ActivitySchedule.Id);
                    abi.ActivitySchedule = abS;

                }
            }
            try
            {
                // The transaction and the lock are taken before the capacity check, so the check
                // and the insert of new bookings happen under the same lock.
                if (isDbUpdateNeed)
                {
                    db.BeginTransaction(IsolationLevel);
                    // Locks all schedules involved, for example every schedule of a season
                    // template.
                    DbHelper.TableActivityScheduleLock(db, schedules.Select(a => a.Id));
                }
                // Any schedule without room for bookingQty at the place stops the whole operation.
                // The place name is appended to the message.
                if (isPlaceQntCheckingNeed)
                {
                    foreach (var schedule in schedules)
                    {
                        bool canSell =
                            PlaceHelper.CanBookPlace(selectedPlace, schedule, bookingQty, operationTime,
                                db);
                        if (!canSell)
                            throw new ControllerException(Resources
                                .BookingTransferController_PreDecideBookingSell_PlaceCannotBeBooked +
                                                          selectedPlace.Name);
                    }
                }

                // Supplied booking infos are reused as they are; otherwise one new info is made
                // per schedule.
                List<ActivityBookingInfo> activityBookingInfo = bookingInfos ?? CreateActivityBookingInfo(schedules, selectedPlace, bookingQty, reserveInterval);

                PriceContext pc0, pc;
                PriceStack ps0, ps;
                try
                {
                    int? placeTypeId = selectedPlace.PlaceTypeId;
                    // A place type id of 0 is treated as no place type when pricing.
                    if (placeTypeId == 0) placeTypeId = null;
                    var activity = defaultSchedule.Activity;
                    var good = activity
                        .Good;
                    // Price comes from the default schedule only, even when several season
                    // schedules are booked. An open-ended schedule passes default(DateTime) as its
                    // end.
                    ActivityBookingInfoHelper.CalcBookingCost(good, client,
                        operationTime, payMean, defaultSchedule.From, defaultSchedule.To ?? default(DateTime), placeTypeId, true, out pc, out ps, out pc0, out ps0);
                    res = ActivityBookingInfoResult.Create(activityBookingInfo, pc, ps, pc0, ps0, true, payMean);
                }
                catch (PriceManagerException e)
                {
                    var err = e.Message;
                    // Pricing errors are wrapped as ControllerException, so public callers turn
                    // them into a failed result instead of throwing.
                    throw new ControllerException(err,e);
                }
                // Both price stacks must allow the sale; a tariff refusal throws
                // ControllerException. The second stack is checked only when present.
                if (res.PriceStack2 != null)
                    Contract.Requires<ControllerException>(res.PriceStack2.Allow,
                        Resources.DenaidByTariff);
                Contract.Requires<ControllerException>(res.PriceStack.Allow,
                        Resources.DenaidByTariff);
                if (isDbUpdateNeed)
                {
                    var aba = StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>.CreateInstance();
                    foreach (var bookingInfoResult in res.ActivityBookingInfo)
                        aba.Insert(db, bookingInfoResult);
                    // New booking infos are inserted and committed together. Nothing is stored
                    // when isDbUpdateNeed is false.
                    db.CommitTransaction();
                }
            }
            catch
            {
                // The rollback matches the transaction opened above. In the read-only mode nothing
                // is rolled back.
                if (isDbUpdateNeed)
                    db.RollbackTransaction();
                throw;
            }
            return res;
        }

        /// <summary>
        /// Builds one NotPayed booking info per schedule for the place and quantity, and sets how
        /// long the place is held. Schedule, activity and place must all be committed.
        /// </summary>
        private static List<ActivityBookingInfo> CreateActivityBookingInfo(List<ActivitySchedule> schedules, Place place,
            decimal bookingQty, TimeSpan? reserveInterval)
        {
            //список информации о бронироваиниии (место распределено на определённое время)
            List<ActivityBookingInfo> activityBookingInfo =
                schedules.Select(schedule =>
                {
                    BookingContract.IsCommited(schedule);
                    Activity activity = schedule.Activity;
                    BookingContract.IsCommited(activity);
                    BookingContract.IsCommited(place);
                    ActivityBookingInfo abi = Stock.CreateInstance<ActivityBookingInfo>();
                    abi.ActivitySchedule = schedule;
                    abi.Place = place;
                    var now = DateTimeExtensions.Now;
                    // Default hold: the current time plus the activity's ReserveMinutes.
                    var bookingTill = now.AddMinutes(activity.ReserveMinutes);
                    if (reserveInterval != null)
                    {
                        // An explicit interval longer than 15 seconds overrides everything. For 30
                        // minutes, the hold ends 30 minutes from now. An interval of 15 seconds or
                        // less is handled as if none was given.
                        if (reserveInterval.Value.TotalSeconds > 15d)
                        {
                            abi.PreBookedTill = now + reserveInterval.Value;
                        }
                        else
                        {
                            // Hold until PlaceReserveTimeLimit minutes before the session starts,
                            // but never shorter than the default. Example: now 10:00,
                            // ReserveMinutes 30, start 12:00. A limit of 60 gives 11:00; a limit
                            // of 120 gives 10:00, which is raised to 10:30.
                            if (activity.PlaceReserveTimeLimit.HasValue)
                            {
                                abi.PreBookedTill = schedule.From.AddMinutes(-activity.PlaceReserveTimeLimit.Value);
                                if (abi.PreBookedTill < bookingTill)
                                    abi.PreBookedTill = bookingTill;
                            }
                            else
                                abi.PreBookedTill = bookingTill;
                        }
                    }
                    else
                    {
                        // Same rule as the short-interval branch: the session start minus the
                        // limit, no earlier than the default hold.
                        if (activity.PlaceReserveTimeLimit.HasValue)
                        {
                            abi.PreBookedTill = schedule.From.AddMinutes(-activity.PlaceReserveTimeLimit.Value);
                            if (abi.PreBookedTill < bookingTill)
                                abi.PreBookedTill = bookingTill;
                        }
                        else
                            abi.PreBookedTill = bookingTill;
                    }


                    abi.Quantity = bookingQty;
                    // New bookings start unpaid. DecideBookingSell later marks them Payed.
                    abi.BookingStatus = ActivityBookingInfoStatus.NotPayed;
                    return abi;
                }).ToList();
            return activityBookingInfo;
        }

        /// <summary>
        /// Pays for a booking that was already pre-decided, charging the client's money stock.
        /// Returns false for a null or unsuccessful result without touching the stack.
        /// </summary>
        public bool GiveoutBookingAfterPreDecide(TransactionStack ts, ServicePoint sp, SuperAccount client, DateTime operationTime,
            ActivityBookingInfoResult abiRes)
        {
            if (object.Equals(abiRes, null))
                return false;
            if (!abiRes.IsSuceeded)
                return false;

            bool stackLocal;
            var cashStock = client.Money;
            // The amount charged is the result's own amount, taken through the instance overload.
            var operationSucceded = DecideBookingSell(ref ts, sp, client, operationTime, abiRes, cashStock, out stackLocal);
            if (!operationSucceded)
                return false;
            // Provides the stack only if it was created during this call. A stack passed in by the
            // caller is left for the caller.
            if (stackLocal)
                TransactionController.ProvideTransaction(ts, false);

            return true;
        }

        /// <summary>
        /// One-step booking: check the point's pay-mean stock, pre-decide with database insert,
        /// then pay. A pre-decision that fails ends in false, not an exception.
        /// </summary>
        public bool GiveoutBooking(TransactionStack ts, ServicePoint sp, SuperAccount client, ActivitySchedule activitySchedule,
            DateTime operationTime, Place selectedPlace, decimal bookingQty,
            PayMean payMean)
        {
            // Throws before any booking info is stored if the service point lacks the needed
            // stock.
            AssertSpPayMean(sp, payMean);
            ActivityBookingInfoResult abiRes = PreDecideBookingSell(client, activitySchedule, operationTime, selectedPlace, bookingQty, payMean);
            var res = GiveoutBookingAfterPreDecide(ts, sp, client, operationTime, abiRes);


            return res;
        }

        /// <summary>
        /// Only currency and bonus pay means are checked, against the service point's money and
        /// bonus stocks. Other pay means pass without a check.
        /// </summary>
        public static void AssertSpPayMean(ServicePoint sp, PayMean payMean)
        {
            if (payMean.Id == SkiObjectsHelper.Currency.Id && sp.Money == null)
                throw new ControllerException("У точки обслуживания отсутствует сток денег");
            if (payMean.Id == SkiObjectsHelper.Bonus.Id && sp.Bonus == null)
                throw new ControllerException("У точки обслуживания отсутствует сток бонусов");
        }

        /// <summary>
        /// Returns a paid booking. Movements are added for the return; then, if asked, the amount
        /// is paid out to cash from the client's money. A locally created stack is provided at the
        /// end. Always returns true when no exception is thrown.
        /// </summary>
        public bool ReturnBooking(TransactionStack ts, ServicePoint sp, SuperAccount client, BookingAccountStock clientBookingStock,
            DateTime operationTime, Place selectedPlace, bool returnToCash = true, ICheckDetailId goods = null)
        {
            bool stackIsLocal;

            // Movements for the return are added first, so the cash payout below goes on the same
            // stack after them.
            var returnedFacility = DecideReturnBooking(ref ts, sp, client, clientBookingStock, operationTime, selectedPlace,out stackIsLocal, goods);
            
            // The payout uses the returned stock's Amount with the default policy for insufficient
            // money.
            if (returnToCash)
                ReturnDepositToCashInternal.Return(ts, client, sp, SkiObjectsHelper.FindMoney(client), returnedFacility.Amount,
                    MoneyNotEnoughPolitics.Default, operationTime);
            // As in the sale path, only a stack created inside this call is provided here.
            if (stackIsLocal)
                TransactionController.ProvideTransaction(ts, false);
            return true;
        }

        /// <summary>
        /// Prepares the return of a booking. The client is first and the service point second in
        /// the master transaction, which is the reverse of the sale. The booking stock, schedule
        /// and booking info are reloaded from the database before the movements are added.
        /// </summary>
        private static AnonimousBookingAccountStock DecideReturnBooking(ref TransactionStack ts, ServicePoint sp,
            SuperAccount client,
            BookingAccountStock clientBookingStock,
            DateTime operationTime, Place selectedPlace, out bool stackIsLocal,ICheckDetailId goods = null)
        {
            BookingContract.IsCommited(selectedPlace);
            BookingContract.IsCommited(clientBookingStock);
            BookingContract.IsCommited(client);
            // The client is reloaded, so its stock list reflects stored data rather than the
            // caller's copy.
            client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
            stackIsLocal = ts == null;
            if (ts == null)
                ts = new TransactionStack();
            // A new stack is created here if the caller passed none. stackIsLocal reports this to
            // ReturnBooking.
            TransactionController.StartMasterTransaction(ts, sp, client, sp.SuperAccount, null, operationTime, goods: goods);
            var bSId = clientBookingStock.Id;
            ActivityBookingInfo abi;
            ActivitySchedule schedule;
            // Replaces the passed booking stock with the stored one found by client id and stock
            // id. The schedule and booking info come out with it.
            GetEntitiesFromDb(client.Id, bSId, out clientBookingStock, out schedule, out abi);

            // The stored booking stock must exist for this client; otherwise the operation ends
            // with a controller error.
            Contract.Requires<ControllerException>(clientBookingStock != null, "Передан неверный сток брони");
            var bookingFacilityAmount = abi.Quantity;

            ActivityAccessor ar = StockDataAccess<Activity, ActivityAccessor>.CreateInstance();
            var activity = ar.LoadActivityBySchedule(schedule.Id);
            // No activity for the schedule gives null without adding any movement.
            if (activity == null) return null;
            var goodCategory = activity.Good;
            string message = null;

            AccountStock spBookingGoods;
            // Facility goods are returned to the point's facility stock, and paid zones to its
            // visit stock. Any other category ends the operation.
            if (goodCategory is FacilityType) spBookingGoods = AccountStockHelper.FindAccountStockWithPrimaryProperty<Facility>(sp, goodCategory);
            else if (goodCategory is PaidZone) spBookingGoods = AccountStockHelper.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(sp, goodCategory);
            else throw new TerminateException("Неподдерживаемый тип стока");
            
            if (spBookingGoods == null)
                message = MessageHelper.NoFacilityForServivePoint(goodCategory.Name, sp.Name);
            if (!string.IsNullOrWhiteSpace(message))
                throw new TerminateException(message, false);
            // AssertActivate is used here, unlike the None used on the sale path.
            var statusResult = spBookingGoods.AssertSpRights((AccountStock)null, sp, client, CheckRightParam.AssertActivate);
            spBookingGoods = statusResult.FoundSpStock;
            // The client's anonymous booking stock of this category, from which the booked
            // quantity goes back.
            var cBookingGoods = client.AccountStocks.OfType<AnonimousBookingAccountStock>().FirstOrDefault(
                            a => a.StockCategory.Id == goodCategory.Id);
            
            // The booking's quantity is what is returned in goods. Money amounts come from the
            // booking stock's balance.
            ReturnBookingTransactions(ts, sp, client, clientBookingStock, operationTime, abi, cBookingGoods, spBookingGoods,
                bookingFacilityAmount, selectedPlace.PlaceTypeId);
            return clientBookingStock;
        }

        /// <summary>
        /// Adds the movements for a return: money back to the client through the point, goods back
        /// to the point, and the status set to PayedReturned. If a second price stack comes out, an
        /// extra cashdesk return from the anonymous stock is added.
        /// </summary>
        private static void ReturnBookingTransactions(TransactionStack ts, ServicePoint sp, SuperAccount client,
            BookingAccountStock clientBookingStock,
            DateTime operationTime,
            ActivityBookingInfo abi, AnonimousBookingAccountStock clientBookingFacility, AccountStock spFacility,
            decimal bookingFacilityAmount, int? placeTypeId = null)
        {
            var stockCategory = clientBookingStock.StockCategory;
            // A category that was only partly loaded, with an undefined stock type, is reloaded so
            // that it can be cast to a pay mean.
            if (stockCategory.StockType == StockName.Undefinded)
                stockCategory = CategoryAccessor.CreateInstance().SelectByKey(stockCategory.Id);
            var bookedFacilityAmount = clientBookingStock.Amount;
            var payMeanCategory = stockCategory as PayMean;
            var anBStock =clientBookingStock.GetParent();
            // The parent anonymous stock is reloaded in the same way when it is only a stub.
            if (anBStock.StockType==StockName.Undefinded)
            {
                AccountStockAccessor asa=AccountStockAccessor.CreateInstance();
                anBStock=asa.SelectByKey(anBStock.Id);
            }
            var schedule = abi.ActivitySchedule;
            // The schedule is re-read from the database before its activity and times are used for
            // pricing.
            schedule = StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>.CreateInstance().SelectByKey(schedule.Id);
            var scheduleArray = new List<ActivitySchedule>();
            scheduleArray.Add(schedule);
            PriceContext pcSp, pcChecker;
            PriceStack psSp, psChecker;
            ActivitySchedule sched = scheduleArray.First();
            Activity activity2 = sched.Activity ;
            Category good2 = activity2.Good ;
            SuperAccount user2 = client;
            DateTime servTime2 = operationTime;
            PayMean payMean2 = payMeanCategory;
            DateTime dateFrom2 = sched.From ;
            // An open-ended schedule is priced with default(DateTime) as its end, as in the
            // pre-decision.
            DateTime dateTo2 = sched.To.HasValue ? sched.To.GetValueOrDefault() : default(DateTime);
            // The price is recomputed at operationTime. The first stack prices the money
            // movements, and the second one, when present, drives the extra return.
            ActivityBookingInfoHelper.CalcBookingCost(good2, user2,
                servTime2, payMean2, dateFrom2, dateTo2, placeTypeId, true, out pcSp, out psSp, out pcChecker, out psChecker);

            // Deferred status change to PayedReturned, stored with the stack's other actions.
            ts.AdditionalDbActions.Add(audbm => StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>.CreateInstance().SetStatus(audbm, abi,
                ActivityBookingInfoStatus.PayedReturned));

            // Both money movements use the money stocks of the point and the client, whatever the
            // booking's pay mean. Example with balance 500: point money −500 then +500, client
            // money +500, booking stock −500.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, sp.Money, client.Money,
                bookedFacilityAmount, operationTime, false, true, psSp, pcSp);

            // Empties the booking stock into the point's money, balancing the payout added just
            // above.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, clientBookingStock, sp.Money,
                bookedFacilityAmount, operationTime, false, true, psSp, pcSp);
            
            // Returns the booked quantity from the client's anonymous booking stock to the point's
            // goods stock, without a price.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, clientBookingFacility, spFacility,
                bookingFacilityAmount, operationTime, false, true);
            // Only when pricing produced a second stack is its Amount also returned through the
            // cashdesk, from the anonymous parent stock.
            if (psChecker != null)
            {
                decimal amount = psChecker.Amount;
                ReturnStockOnCashdesk.Return(ts, client, sp, anBStock, amount, false, operationTime);
            }
        }

        public bool DeletePreDecidedBookingInfo(List<ActivityBookingInfo> abi)
        {
            // The ids are computed lazily and only read when the delete query runs.
            var ids = abi.Select(a => a.Id);
            return DeletePreDecidedBookingInfo(ids);
        }

        /// <summary>
        /// Deletes the stored booking infos with these ids right away, outside any transaction
        /// stack. Returns true if at least one row was removed, and false for an empty id list.
        /// </summary>
        public bool DeletePreDecidedBookingInfo(IEnumerable<int> ids)
        {
            var deleted = new DataContext().GetTable<ActivityBookingInfo>()
                .Where(@_ => ids.Contains(@_.Id))
                .Delete();
            return deleted != 0;
        }

        /// <summary>
        /// Redeems a paid booking for the actual service. If no stack is passed, one is created and
        /// provided once the movements are added. Returns the display indication for the access.
        /// </summary>
        public SellFacilityBookingIndication SellFacilityForBooking(ref TransactionStack tStack, ServicePoint checkPoint, SuperAccount client,
            DateTime operationTime, bool isOffline, Geography geographyPlace, int activityId, 
            int placeId, int facilityTypeId, BookingAccountStock bookingStock, 
            ActivityBookingInfoStatus newBookingStatus= ActivityBookingInfoStatus.Booked)
        {
            
            var localStack = false;
            // tStack is ref, so the caller gets back the stack created here.
            if (tStack == null)
            {
                tStack = new TransactionStack();
                localStack = true;
            }
            var result = DecideSellFacilityForBooking(tStack, checkPoint, operationTime, isOffline, geographyPlace, activityId,
                              placeId, facilityTypeId, bookingStock, newBookingStatus);
            if (localStack)
                TransactionController.ProvideTransaction(tStack, false);
            return result;
        }

        /// <summary>
        /// Checks that a paid booking may be redeemed now at this point: parent activation period,
        /// tariff, status, matching ids and the time window. It then adds the movements that turn
        /// it into a real facility or visit and returns what to display. Any failed check throws.
        /// </summary>
        public SellFacilityBookingIndication DecideSellFacilityForBooking(TransactionStack ts, ServicePoint sp, DateTime operationTime, bool isOffline, Geography geography, int activityId,
            int placeId, int categoryId, BookingAccountStock clBookingStock, ActivityBookingInfoStatus newBookingStatus = ActivityBookingInfoStatus.Booked)
        {
            ActivitySchedule schedule;
            SuperAccount client;
            // Checks the point and the booking stock, and yields the client and the schedule from
            // the booking.
            BookingContract.AssertDecideSellFacilityParameters(sp, clBookingStock, out client, out schedule);

            var anonimousBookingAccountStock = clBookingStock.GetParent();
            // A time-limited parent stock is activated if possible. Its activation period must
            // cover the booked session.
            if (anonimousBookingAccountStock is ITimeable)
            {
                var timeAcc=anonimousBookingAccountStock as ITimeable;
                TryActivateActivity.TryActivate(timeAcc, operationTime, true, true);
                ActPeriodTerminator.AssertPeriod(timeAcc,clBookingStock.ActivityBookingInfo.ActivitySchedule.From,clBookingStock.ActivityBookingInfo.ActivitySchedule.To??default(DateTime));
            }
            // A stub parent is reloaded. If the reload finds nothing, the stub is kept.
            if (anonimousBookingAccountStock.StockType == StockName.Undefinded)
            {
                var accSt = BLToolkit.DataAccess.DataAccessor<AccountStock, AccountStockAccessor>.CreateInstance()
                    .SelectByKey(anonimousBookingAccountStock.Id);
                if (accSt != null)
                    anonimousBookingAccountStock = accSt;
            }
            // The pay mean is the category of the anonymous parent stock. It is used both for the
            // tariff check and for pricing.
            var payMean = anonimousBookingAccountStock.StockCategory as PayMean;
            // Finds or creates the point's stock matching the parent stock. A stock not yet stored
            // gets a deferred service-point detail insert.
            AccountStock spPayMeanStock =
                CheckRightActivity.CheckRight<AccountStock>(
                    anonimousBookingAccountStock, null, sp,
                    CheckRightParam.None);
            if (spPayMeanStock.IsNotCommitted)
            {
                ts.AdditionalDbActions.Add(db =>
                //Определяем правую часть движения, сток, служащий для хранения денег на точке
                    DataAccessor.CreateInstance<ServicePointDetailAccessor>().Insert(db, sp.Id, spPayMeanStock.Id,
                        ServicePoint.Convert(sp.SpType))
                    );
            }
            var foundCategory= BLToolkit.DataAccess.DataAccessor<Category, CategoryAccessor>.CreateInstance().SelectByKey(categoryId);
            // Only cashless and cash booking payment methods are passed to the tariff check.
            var payMeanTypes = new BookingPayMethod[]
               {
                   BookingPayMethod.Cashless,
                   BookingPayMethod.Cash
               };
            // Fails with the booking-tariff message if the tariff does not allow this category
            // with this pay mean.
            TariffController.Validate(
                foundCategory,
                payMean, MessageHelper.BookingTariffDeny,payMeanTypes);
            //проверка корректности состояния и данных брони
            if (clBookingStock.ActivityBookingInfo.BookingStatus != ActivityBookingInfoStatus.Payed)
            {

                // Only Payed bookings can be redeemed. Any other status ends the operation, and
                // the status name is put in the message.
                var comment = MessageHelper.WrongBookingStatus(LocalizedEnumConverter.EnumToString(clBookingStock.ActivityBookingInfo.BookingStatus));
                throw new TerminateException(comment, comment, true);
            }
            var activityBookingInfo = clBookingStock.ActivityBookingInfo;
            var activity = schedule.Activity;
            var selectedPlace = activityBookingInfo.Place;
            var categoryFromStock =activity.Good;

            //определяем актуальность брони

            operationTime = default(DateTime) == operationTime ? DateTimeExtensions.Now : operationTime;
            string stockAssertionMessage;
            // The booking stock must match the requested activity, place and category ids. Any
            // mismatch ends the operation with the helper's message.
            if (!BookingTransferHelper.AssertStockMatching(clBookingStock, activityId, placeId, categoryId,
                out stockAssertionMessage))
                throw new TerminateException(stockAssertionMessage, stockAssertionMessage, true);
            // All times are cut to whole minutes. Entry is allowed from LuftMinutes before the
            // start until the end. Example: start 10:00, luft 15, end 11:00 allows 09:45 to 11:00
            // and refuses 09:44. With no end, the window's end is the operation time itself.
            var beginTime = schedule.From.Truncate(TimeSpan.FromSeconds(60).Ticks);
            //округлить до минут
            var now = operationTime.Truncate(TimeSpan.FromSeconds(60).Ticks);
            //округлить до минут
            var endTime = (schedule.To??operationTime).Truncate(TimeSpan.FromSeconds(60).Ticks);
            var inTime = beginTime.AddMinutes(-schedule.LuftMinutes) <= now && now <= endTime;
            if (!inTime)
            {
                throw new TerminateException(Resources.BookingTransferController_DecideSellFacilityForBooking_InvalidBookingForPay,
                    MessageHelper.BookingNotInTime(beginTime, endTime), true);
            }
            var pz = categoryFromStock as PaidZone;
            // For a paid zone the point's first visit stock is used. For other goods, the point's
            // stock whose primary property is the good category is used.
            AccountStock spFacility = pz != null
                                          ? pz.GetFirstStockByCategory<PaidZoneVisit>(sp.AccountStocks)
                                          : AccountStockHelper.FindAccountStockWithPrimaryProperty<AccountStock>(sp, categoryFromStock);
            if (spFacility == null)
            {
                string errorMessage =
                    MessageHelper.NoFacilityForServivePoint(categoryFromStock.Name, sp.Name);
                // The operation ends only when the helper gives a non-empty message.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    throw new TerminateException(errorMessage, true);
            }
            var statusResult = spFacility.AssertSpRights((AccountStock)null, sp,
                client, CheckRightParam.None);
            spFacility = statusResult.FoundSpStock;
            // The point's stock must have an owner that is not operatable, while the client
            // stock's owner must be operatable. Either mismatch throws.
            if (spFacility.Owner.IsOperatable)
                throw new InvalidOperationException("Неверный владелец стока");
            var clBookingGoods = statusResult.FoundClientStock;
            if (!clBookingGoods.Owner.IsOperatable)
                throw new InvalidOperationException("Неверный владелец стока");
            //расчитываем сумму, которую необходимо заплатить
            var amount =clBookingStock.Amount ;
            var dayType = SkiObjectsHelper.GetDayType(activity.Calendar, operationTime);
            // The price comes from the activity calendar's day type at operationTime. FixedAmount
            // is set to the booked quantity before calculating.
            var pc = PriceManager.Instance.InitPriceContext(categoryFromStock, payMean, dayType, (decimal)0.0,
                operationTime, operationTime, operationTime, client);
            pc.FixedAmount = activityBookingInfo.Quantity;
            var ps = PriceManager.Instance.Calculate(pc);
            // A client anonymous booking stock of this category holding at least one unit is
            // required.
            var clBookingFacility =
                client.AccountStocks.OfType<AnonimousBookingAccountStock>()
                      .Where(a => a.StockCategory.Id == categoryFromStock.Id).Where(a=>a.Amount>=1m).FirstOrDefault() as
                AnonimousBookingAccountStock;
            // Without such a unit the operation ends with the no-booking message.
            if (clBookingFacility == null)
                throw new TerminateException(Resources.BookingTransferController_DecideSellFacilityForBooking_NoBooking,
                                             MessageHelper.NoBooking(), true);
            //Добавляем транзакцию
            GenerateSellFacilityForBookingTransactions(ts, sp, client, operationTime, isOffline, geography,
                                                       clBookingStock, spPayMeanStock, amount,
                                                       spFacility, clBookingGoods, clBookingFacility, 1, ps, pc,
                                                       activityBookingInfo, newBookingStatus);
            // The booking stock's Amount is read again after the movements are added. This value
            // is what the display message shows.
            amount = clBookingStock.Amount;
            string message;
            var indicator = clBookingStock.StockCategory as IIndicate;
            // The message and indication come from the booking stock, the schedule, the place, and
            // the category if it implements IIndicate.
            BookingTransferHelper.GetDisplayMessage(clBookingStock, true, amount, schedule, selectedPlace, indicator,
                                                    out message, out var indication);
            // The booking stock itself is returned as the access type.
            var departureIndication = new SellFacilityBookingIndication
            {
                Indication = indication,
                MessageToDisplay = message,
                AccessType = clBookingStock
            };
            return departureIndication;
        }

        /// <summary>
        /// Adds one master transaction to ts for redeeming a booking: the booking's money goes to
        /// the point's pay-mean stock, one anonymous booking unit passes through the point's goods
        /// stock to the client's real goods stock, and the new booking status is deferred.
        /// </summary>
        internal static void GenerateSellFacilityForBookingTransactions(TransactionStack ts, ServicePoint sp,
            SuperAccount client, DateTime operationTime, bool isOffline, Geography geography,
                BookingAccountStock bookingStock, AccountStock spPayMeanStock,
            decimal amount, AccountStock spFacility, AccountStock clientFacility,
            AnonimousBookingAccountStock anonimousBookingStock,
            decimal facilityAmount, PriceStack ps, PriceContext pc,
            ActivityBookingInfo bookingInfo,
            ActivityBookingInfoStatus newBookingStatus)
        {
            // Opens the master transaction with the point first and the client second. All
            // movements below belong to it.
            TransactionController.StartMasterTransaction(ts, sp, sp.SuperAccount, client, geography, operationTime,
                isOffline);
            //добавляем транзакции для магазина
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, bookingStock, spPayMeanStock, amount, operationTime, isOffline, true, ps, pc);
            // Example with amount 500 and facilityAmount 1: booking stock −500, point pay mean
            // +500, anonymous booking −1, point goods +1 then −1, client goods +1.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, anonimousBookingStock, spFacility, facilityAmount, operationTime, isOffline, true);
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, spFacility, clientFacility, facilityAmount, operationTime, isOffline, true);
            // The status update is deferred to the stack. The default status is Booked, as set by
            // the callers.
            ts.AdditionalDbActions.Add(db => StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>.CreateInstance().SetStatus(db, bookingInfo,
                newBookingStatus));
        }
    }
}
