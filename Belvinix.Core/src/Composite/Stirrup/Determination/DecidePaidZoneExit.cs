/*
 * Decides what a client owes when leaving a paid zone and builds the transactions for that exit.
 * The booking Decide matches the client's active booking stocks against the activity's schedules
 * at entry time. It then sorts the exit time, possibly moved to the expected exit, into the
 * schedule's windows and either charges time past the booking, including gaps between follow-on
 * bookings, or records a zero-money exit. The legacy Decide tries that booking path when an
 * activity id is given and otherwise falls back to DecideClassical, which lets abonements cover
 * the visit, prices the rest by time tariff, applies a discount and checks the balance. Both paths
 * share SetExitTime, a validator that locates the visit and time stocks, and a transaction maker
 * that the code starts with StartMt before registering money moves or exit transactions. Booking
 * status changes are handed to the maker as actions on a DbManager rather than executed in place.
 */
using BLToolkit.Data.Linq;
using global::BLToolkit.Data;
using global::BLToolkit.DataAccess;
using global::BLToolkit.EditableObjects;
using global::BLToolkit.Reflection;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Composite.Stirrup.Determination.Helpers;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay.ServicePointActivities;
using Belvinix.Core.Properties;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction.Terminators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
    /// <summary>
    /// Holder of static exit-decision methods with no fields, so all state travels through the
    /// maker, the validator and the returned PaidZoneDecideResult.
    /// </summary>
    public class DecidePaidZoneExit
    {
        /// <summary>
        /// Booking-based exit decision. It returns the assert function's early result when no
        /// booking fits. Otherwise it registers the exit on the maker and returns a result whose
        /// BookingAccessType is the matched booking stock. When maker or ts are supplied, the
        /// caller's transaction stack receives the transactions.
        /// </summary>
        public static PaidZoneDecideResult Decide(ServicePoint sp, SuperAccount client, PaidZone zone, DateTime operationTime, bool isOffline,
            Geography geography, int placeId, int activityId, bool failIfNotEnoughMoney = true, TransactionStack ts = null, bool isThrowTerminateException = true,
            IDecideExitTransactionMaker maker = null, IDecideExitValidator validator=null, bool expectClose=false)
        {
            // A caller-supplied validator is used as is; otherwise a DecideExitValidator is built
            // from client and sp.
            validator = validator ?? new DecideExitValidator(client, sp);
            validator.AssertSpNotNull();

            Contract.Requires<ArgumentNullException>(client != null, "client");
            Contract.Requires<ArgumentNullException>(zone != null, "Не найдена платная зона");
            // Unlike DecideClassical, which throws when operationTime is unset, this path
            // substitutes the current time.
            if (operationTime == default(DateTime))
                operationTime = Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.Now;

            PaidZoneVisit clientVisit, visitOpen;
            PaidZoneTime timeStock, timeOpen;
            // Fills the open and the client's visit and the open and the client's time stock;
            // clientVisit's EnterTime anchors every schedule lookup below.
            validator.DetermineVisitAndTimeStocks(zone, out visitOpen, out clientVisit, out timeOpen, out timeStock);
            var enterTime = clientVisit.EnterTime;
            // Left as a lazy query over the client's active booking stocks; it is enumerated again
            // by GetUsingBookingStocks and by CoverByBookingAndAppendAdditionalTsAction.
            var matchingBookingStocks = client.AccountStocks.OfType<BookingAccountStock>().Where(a => a.IsActive);
            

            // Keeps only bookings whose schedule window contained the entry time and whose status
            // is GoneOutFromPassMomentOnTableHead.
            var usingBookingStocks = GetUsingBookingStocks(matchingBookingStocks, enterTime);

            // The returned function takes a failure predicate; whenever it yields a non-null
            // result, Decide returns that result at once instead of continuing.
            var throwIfThrowTerminateExceptionSpecified = DecidePaidZoneCommon.DefineAssertFunction(isThrowTerminateException);

            PaidZoneDecideResult assertFail =
                throwIfThrowTerminateExceptionSpecified(
                    () => usingBookingStocks.Count == 0, null);

            if (assertFail != null)
                return assertFail;

            // Schedules are looked up for this activity and zone as of the entry time, not the
            // exit time.
            var activitySchedules =
                DecidePaidZoneCommon.GetActivitySchedules(activityId, zone.Id, enterTime);
            // Picks the first booking stock whose schedule is among these schedules and whose
            // place passes the parent-place check; null means no booking covers this entry.
            var accessType = GetAccessTypeStock(activitySchedules, usingBookingStocks);

            assertFail = throwIfThrowTerminateExceptionSpecified(
                    () => accessType == null, null);

            if (assertFail != null)
                return assertFail;

            // Called after GetAccessTypeStock assigned the looked-up schedule to this stock's
            // booking info, so that assignment is part of what gets accepted.
            accessType.AcceptChanges();

            var attendantAmount =
                PaidZoneAttendantHelper.GetAttendantAmount(accessType, zone.Id);

            // The attendant flag depends on this booking's attendant amount and on the visit; it
            // is also handed to the maker's constructor.
            var isAttendantPass = PaidZoneVisitActivity.IsAttendantPassOnExit(attendantAmount, clientVisit);

            // Контекст и стек цен
            PriceContext pc;
            PriceStack ps;

            // This is the schedule assigned during the join, so the window checks below use the
            // instance returned by GetActivitySchedules.
            var activitySchedule = accessType.ActivityBookingInfo.ActivitySchedule;
            Contract.Requires<InvalidOperationException>(activitySchedule != null, "Не найдено расписание мероприятия");

            // The exit time is computed before the maker exists. The window checks below use it
            // for every window.
            var selectedExitTime = SetExitTime(zone, clientVisit, operationTime);

            // With no maker supplied, transactions go onto ts, or onto a fresh TransactionStack
            // when ts is null; the result exposes the stack as maker.Ts.
            maker = maker ?? new DecideExitTransactionMaker(ts ?? new TransactionStack(), sp, client, operationTime, zone, isAttendantPass);

            // The classical path calls StartMt with no geography and false as the last argument;
            // here geography and true are passed.
            maker.StartMt(sp, isOffline, geography, true);

            // Three exit windows in the schedule's own time order. Past LuftedSafeTo the overrun
            // is charged. Between SafeTo and LuftedSafeTo the exit is free and the booking is
            // marked passed. From LuftedFrom to SafeTo the exit is free. Before LuftedFrom it
            // throws. All three checks use the expected-exit-adjusted time.
            if (IsExitAfterEndingLuft(selectedExitTime, activitySchedule.LuftedSafeTo))
            {
                // Example: SafeTo 11:00 and LuftedSafeTo 11:15. An exit at 11:16 lands here, 11:15
                // falls into the ending-luft branch because that check is inclusive, and exactly
                // 11:00 counts as during the schedule. Here the follow-on bookings of the same
                // activity get their new statuses first and come back for extra payment.
                var upPayBookingStocks = CoverByBookingAndAppendAdditionalTsAction(placeId, activitySchedule, accessType,
                    selectedExitTime, matchingBookingStocks, maker);
                // Builds the uncovered time ranges and registers per-booking pay transactions, or
                // one attendant zero-money transaction, on the maker.
                var ranges = DetermineRangesAndAddTransactions(sp, client, enterTime, selectedExitTime,
                    zone, isOffline, activitySchedule, maker, upPayBookingStocks);

                // The booking stock's category decides how DetermineAdditionalPay prices the
                // ranges: a Currency category prices against the zone, any other category through
                // the zone's base tariff for it.
                var parentCategory = accessType.StockCategory;

                // An empty list means every gap and the final overrun stayed within luft, so
                // nothing beyond the booking is charged.
                var extraPayRequired = ranges.Count > 0;
                if (extraPayRequired)
                {
                    DetermineAdditionalPay(client, zone, parentCategory, ranges, activitySchedule.From, out pc, selectedExitTime, out ps);

                    // The shortage policy comes from the zone, relaxed to Ignore when
                    // failIfNotEnoughMoney is false unless the zone demands DenyAndTerminate.
                    maker.RegisterMoneyMove(sp, isOffline, ps, DefineMoneyNotEnoughPolitics(zone, failIfNotEnoughMoney), pc, expectClose: expectClose);
                }
                else
                {
                    // The result still carries a price context and stack, both computed from a
                    // zero FixedAmount.
                    var pair = ZeroPricePair();
                    pc = pair.Item1;
                    ps = pair.Item2;
                }
            }
            else if (IsExitDuringEndingLuft(selectedExitTime, activitySchedule.SafeTo, activitySchedule.LuftedSafeTo))
            {
                // если клиента попросили выйти или он ушел на перерыв т.е. вышел 
                // между временами SafeTo и LuftedSafeTo, то времени считаем что ему бесплатно 
                Action<DbManager> action = db =>
                       ActivityBookingInfoAccessor.CreateInstance().SetStatus(db, accessType.ActivityBookingInfo, ActivityBookingInfoStatus.IsPassed);

                // The status update is not executed here; it is handed to the maker as an action
                // on a DbManager.
                maker.AdditionalDbAction(action);
                // The zero-money transaction is dated by the visit's entry time, not the exit
                // time.
                maker.ZeroMoneyTran(sp, clientVisit.EnterTime);
                var pair = ZeroPricePair();
                pc = pair.Item1;
                ps = pair.Item2;
            }
            else if (IsExitDuringActivitySchedule(selectedExitTime, activitySchedule.LuftedFrom, activitySchedule.SafeTo))
            {
                // Inside the schedule window nothing is charged and, unlike the ending-luft
                // branch, the booking status is left unchanged.
                maker.ZeroMoneyTran(sp, clientVisit.EnterTime);
                var pair = ZeroPricePair();
                pc = pair.Item1;
                ps = pair.Item2;
            }
            else
            {
                // No result is returned for this case; the exception propagates, and the legacy
                // Decide does not fall back to the classical path for it.
                throw new InvalidOperationException("Выход до начала люфта у мероприятия");
            }
            // Every non-throwing branch ends here, passing both the client's and the open visit
            // and time stocks to the maker.
            maker.ExitTransactions(sp, clientVisit, visitOpen, 1m, timeOpen, timeStock);

            var place = accessType.ActivityBookingInfo.Place;

            // AbonementSubstracts and ClassicAccessType stay null on this path; the legacy Decide
            // recognises a booking result by its non-null BookingAccessType.
            return new PaidZoneDecideResult
            {
                MessageToDisplay = MessageHelper.BookingPay(activitySchedule, place),
                AttendantAmount = attendantAmount,
                IsAttendantPass = isAttendantPass,
                BookingAccessType = accessType,
                ClassicAccessType = null,
                AbonementSubstracts = null,
                TransactionStack = maker.Ts,
                PriceStack = ps,
                PriceContext = pc,
            };
        }

        /// <summary>
        /// In-memory join of schedules and booking stocks on schedule Id, filtered by
        /// PlaceIsParentForPlace on the schedule's place and the booking's place. Returns null when
        /// nothing matches.
        /// </summary>
        private static BookingAccountStock GetAccessTypeStock(IEnumerable<ActivitySchedule> activitySchedules, IEnumerable<BookingAccountStock> usingBookingStocks)
        {
            // Passed to every PlaceIsParentForPlace call in this join; a new dictionary is created
            // on each call of this method, so nothing carries over between decisions.
            var leafs = new Dictionary<int, List<Place>>();
            var sts = (from rs in activitySchedules
                        join bsas in usingBookingStocks on rs.Id equals bsas.ActivityBookingInfo.ActivitySchedule.Id
                        where DecidePaidZoneCommon.PlaceIsParentForPlace(rs.Place.Id, bsas.ActivityBookingInfo.Place.Id, leafs)
                        select new { rs, bsas }).AsEnumerable().Select(a =>
                        {
                            // Side effect inside the projection: the stock's booking info takes
                            // the schedule instance from activitySchedules. Because FirstOrDefault
                            // stops at the first element, only the returned stock is modified.
                            a.bsas.ActivityBookingInfo.ActivitySchedule = a.rs;
                            return a.bsas;
                        });

            var accessType = sts.FirstOrDefault();
            return accessType;
        }

        /// <summary>
        /// Example: LuftedFrom 9:45 and SafeTo 11:00 accept an entry at 9:45, 10:30 or 11:00 but
        /// not 9:40 or 11:01, and only when the status is GoneOutFromPassMomentOnTableHead. The
        /// result is a list, so later counts do not re-run the filter.
        /// </summary>
        public static List<BookingAccountStock> GetUsingBookingStocks(IEnumerable<BookingAccountStock> allBookingStocks, DateTime enterTime)
        {
            var usingBookingStocks = allBookingStocks.Where(a =>
            {
                var bkInfo = a.ActivityBookingInfo;
                var mmm = bkInfo.ActivitySchedule.LuftedFrom;
                var afterStartOrLuft = mmm <= enterTime 
                && bkInfo.ActivitySchedule.SafeTo >= enterTime;
                var isConsumer = bkInfo.BookingStatus == ActivityBookingInfoStatus.GoneOutFromPassMomentOnTableHead;
                return isConsumer && afterStartOrLuft;
            }).ToList();
            return usingBookingStocks;
        }

        /// <summary>
        /// Runs a PriceContext with FixedAmount 0 through PriceManager, giving the pair used by
        /// each zero-charge outcome of the booking Decide.
        /// </summary>
        private static Tuple<PriceContext, PriceStack> ZeroPricePair()
        {
            var ctx = TypeAccessor.CreateInstance<PriceContext>();
            ctx.FixedAmount = 0;
            var stack = PriceManager.Instance.Calculate(ctx);
            return new Tuple<PriceContext, PriceStack>(ctx, stack);
        }

        /// <summary>
        /// Strict comparison: an exit exactly at LuftedSafeTo is not an overrun.
        /// </summary>
        private static bool IsExitAfterEndingLuft(DateTime exitTime, DateTime luftEndTime)
        {
            return exitTime > luftEndTime;
        }

        /// <summary>
        /// Covers the interval after SafeTo up to and including LuftedSafeTo.
        /// </summary>
        private static bool IsExitDuringEndingLuft(DateTime operationTime, DateTime schedTo, DateTime luftEndTime)
        {
            return operationTime > schedTo && operationTime <= luftEndTime;
        }

        /// <summary>
        /// Inclusive on both ends, so an exit exactly at SafeTo counts as during the schedule.
        /// </summary>
        private static bool IsExitDuringActivitySchedule(DateTime operationTime, DateTime luftStartTime, DateTime schedTo)
        {
            return operationTime >= luftStartTime && operationTime <= schedTo;
        }

        /// <summary>
        /// Определяет сколько денег нужно взять за посещение к этим временам учитывая тариф времени посещения зоны
        /// из цен, определяемых валютой <see cref="SkiObjectsHelper.Currency"/> выводит стек цен и контекст цен   
        /// </summary>
        /// <param name="client"></param>
        /// <param name="zone"></param>
        /// <param name="ranges"></param>
        /// <param name="upPayPriceContext"></param>
        /// <param name="start"></param>
        /// <param name="exitTime"></param>
        /// <param name="parentCategory">тариф времени абонемента</param>
        /// <param name="upPayPriceStack"></param>
        private static void DetermineAdditionalPay(SuperAccount client, PaidZone zone, Category parentCategory, IEnumerable<DateRange> ranges, DateTime start,
            out PriceContext upPayPriceContext, DateTime exitTime, out PriceStack upPayPriceStack)
        {
            // Chosen once per call from the runtime type of parentCategory, then reused for every
            // range.
            Func<DateTime, TimeSpan, Category, Tuple<PriceContext, PriceStack>> calcTimeHelper;
            if (parentCategory is Currency)
            {
                // Currency category: prices the range against the zone itself, with no base tariff
                // lookup.
                calcTimeHelper = (end, shift, category) =>
                {
                    PriceContext pc;
                    PriceStack ps;
                    TimeTariffActivity.Calculate(client, zone, SkiObjectsHelper.Currency, start, end, shift,
                        out pc, out ps, exitTime);
                    return new Tuple<PriceContext, PriceStack>(pc, ps);
                };
            }
            else
            {
                calcTimeHelper = (end, shift, category) =>
                {
                    PriceContext pc;
                    PriceStack ps;
                    // The base tariff for this zone and category is read on each invocation, so
                    // once per range.
                    var baseTariff = DataAccessor<BaseTariff, BaseTariffAccessor>
                        .CreateInstance().Select(zone.Id, parentCategory.Id);


                    // Priced against the booking's category, with the base tariff's
                    // TimingScheduleTime passed through.
                    TimeTariffActivity.Calculate(client, category, SkiObjectsHelper.Currency, start, end, shift,
                        out pc, out ps, exitTime, baseTariff.TimingScheduleTime);
                    return new Tuple<PriceContext, PriceStack>(pc, ps);
                };
            }

            decimal upPay = 0;
            foreach (var range in ranges)
            {
                var end = range.To;
                // Each range is priced from the activity start up to range.To, shifted by how far
                // range.From lies after that start. Example: start 10:00 and range 12:00 to 12:40
                // give end 12:40 and shift 2:00.
                var shift = range.From - start;
                var calcRes = calcTimeHelper.Invoke(end, shift, parentCategory);
                // These per-range values are overwritten on each pass and replaced after the loop;
                // only the amount is accumulated.
                upPayPriceContext = calcRes.Item1;
                upPayPriceStack = calcRes.Item2;

                upPay += upPayPriceStack.Amount;
            }

            // The caller gets one context whose FixedAmount is the sum, recalculated into a fresh
            // stack; ranges costing 150 and 90 give FixedAmount 240.
            upPayPriceContext = TypeAccessor.CreateInstance<PriceContext>();
            upPayPriceContext.FixedAmount = upPay;
            upPayPriceStack = PriceManager.Instance.Calculate(upPayPriceContext);
        }

        /// <summary>
        /// Example: with failIfNotEnoughMoney true the zone's policy comes back unchanged; with
        /// false, DenyAndTerminate stays and any other policy becomes Ignore.
        /// </summary>
        private static MoneyNotEnoughPolitics DefineMoneyNotEnoughPolitics(PaidZone zone, bool failIfNotEnoughMoney)
        {
            var policy = zone.MoneyPolitics;
            if (!failIfNotEnoughMoney && policy != MoneyNotEnoughPolitics.DenyAndTerminate)
                policy = MoneyNotEnoughPolitics.Ignore;
            return policy;
        }

        /// <summary>
        /// Finds later schedules of the same activity at placeId that begin between the current
        /// schedule's To and the exit. It queues a status change for the entry booking and for each
        /// matching follow-on booking, and returns the follow-on bookings, entry booking excluded,
        /// in schedule start order.
        /// </summary>
        private static List<BookingAccountStock> CoverByBookingAndAppendAdditionalTsAction(int placeId, ActivitySchedule activitySchedule, BookingAccountStock enterBookingStock,
            DateTime exitTime, IEnumerable<BookingAccountStock> allBookingStocks, IDecideExitTransactionMaker maker)
        {
            List<ActivitySchedule> matchedActivitySchedules;

            // This connection serves only the read; the status updates use whatever DbManager the
            // action is invoked with.
            using (var db = new DbManager())
            {
                var tableChecks = db.GetTable<ActivitySchedule>();
                // From >= To includes a schedule starting right as the current one ends; From <
                // exitTime excludes one starting at the exit moment.
                var query = tableChecks
                           .Where(
                               s => s.From >= activitySchedule.To && s.From < exitTime
                                && s.Activity.Id == activitySchedule.Activity.Id && s.Place.Id == placeId);

                // Sorting by From makes the returned bookings, and so the gap ranges built from
                // them, follow schedule order.
                matchedActivitySchedules = ActivityScheduleAccessor.CreateInstance().SelectWithUpload(db, query).OrderBy(a => a.From).ToList();
            }

            // Only bookings with status IsStaff are candidates for the follow-on schedules.
            var usingBookingStocks = allBookingStocks.Where(a => a.IsActive).Where(a => a.ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.IsStaff).ToList();

            var basToPayList = new List<Tuple<BookingAccountStock, ActivityBookingInfoStatus>>();
            // The entry booking is always listed first and marked IsPassed, whatever the exit
            // time.
            basToPayList.Add(new Tuple<BookingAccountStock, ActivityBookingInfoStatus>(enterBookingStock, ActivityBookingInfoStatus.IsPassed));

            foreach (var matchSchedule in matchedActivitySchedules)
            {
                // At most one booking per schedule is taken; if several share the schedule Id, the
                // first wins.
                var bas = usingBookingStocks.FirstOrDefault(a => a.ActivityBookingInfo.ActivitySchedule.Id == matchSchedule.Id);
                if (bas != null)
                {
                    // Example: exit 13:20. A follow-on with SafeTo 12:30 becomes IsPassed; one
                    // with SafeTo 14:00 is still running at the exit and becomes
                    // GoneOutFromPassMomentOnTableHead.
                    var statusNext = matchSchedule.SafeTo <= exitTime
                                         ?
                                             ActivityBookingInfoStatus.IsPassed
                                         :
                                             ActivityBookingInfoStatus
                                                 .GoneOutFromPassMomentOnTableHead;
                    basToPayList.Add(new Tuple<BookingAccountStock, ActivityBookingInfoStatus>(bas, statusNext));
                }
            }

            if (basToPayList.Count > 0)
            {
                // Captures basToPayList; the statuses are set in list order when the action is
                // invoked.
                Action<DbManager> action = (db) =>
                {
                    var tableInfo = db.GetTable<ActivityBookingInfo>();
                    foreach (var item in basToPayList)
                    {
                        var bookingAccountStock = item.Item1;
                        var statusNext = item.Item2;

                        var bookingInfo = bookingAccountStock.ActivityBookingInfo;

                        ActivityBookingInfoAccessor.CreateInstance().SetStatus(db, bookingInfo, statusNext);
                    }
                };

                maker.AdditionalDbAction(action);
            }

            // Drops the entry booking by Id, leaving only the follow-on bookings that need extra
            // payment.
            var bookingStocksToAdditionalPay = basToPayList.Select(a => a.Item1).Where(a => a.Id != enterBookingStock.Id).ToList();
            return bookingStocksToAdditionalPay;
        }
        /// <summary>
        /// Collects the time no booking covers from the entered schedule through to the exit,
        /// skipping gaps not longer than the larger luft of the two adjacent schedules. It
        /// registers either one attendant zero-money transaction or one booking pay transaction per
        /// follow-on booking.
        /// </summary>
        private static List<DateRange> DetermineRangesAndAddTransactions(ServicePoint sp, SuperAccount client, DateTime enterTime,
            DateTime exitTime, PaidZone zone, bool isOffline, ActivitySchedule activitySchedule, IDecideExitTransactionMaker maker, List<BookingAccountStock> basToAdditionalPay)
        {
            var ranges = new List<DateRange>();

            var activityFrom = activitySchedule.From;
            var scheduleDuration = activitySchedule.Duration;

            // Without follow-on bookings the whole stretch from SafeTo to the exit is one range,
            // added with no luft comparison, and an attendant zero-money transaction dated at
            // entry is registered.
            if (basToAdditionalPay.Count == 0)
            {
                var range = new DateRange
                {
                    From = activitySchedule.SafeTo,
                    To = exitTime,
                };
                ranges.Add(range);
                maker.AttendantZeroMoneyTran(sp, enterTime);
            }
            else
            {
                BookingAccountStock prevBas = null;
                foreach (var bookingAccountStock in basToAdditionalPay)
                {
                    DateTime activityScheduleFromDateTime;
                    int leftMinutes;
                    if (prevBas == null)
                    {
                        // первое подвешенное или завершенное мероприятие
                        var activityScheduleCurr = bookingAccountStock.ActivityBookingInfo.ActivitySchedule;
                        // First follow-on: the gap runs from the end of the entered schedule, From
                        // plus Duration, to this booking's start, and the larger luft of the two
                        // schedules is allowed.
                        leftMinutes = Math.Max(activitySchedule.LuftMinutes, activityScheduleCurr.LuftMinutes);
                        activityScheduleFromDateTime = activityFrom + scheduleDuration;
                        // activityFrom now holds this booking's start and serves as the end of the
                        // range built below.
                        activityFrom = activityScheduleCurr.From;
                    }
                    else
                    {
                        leftMinutes = Math.Max(prevBas.ActivityBookingInfo.ActivitySchedule.LuftMinutes,
                            bookingAccountStock.ActivityBookingInfo.ActivitySchedule.LuftMinutes);

                        // Later follow-ons measure the gap from the previous booking's SafeTo
                        // rather than from its From plus Duration.
                        activityScheduleFromDateTime = prevBas.ActivityBookingInfo.ActivitySchedule.SafeTo;
                        activityFrom = bookingAccountStock.ActivityBookingInfo.ActivitySchedule.From;
                    }


                    var range = new DateRange
                    {
                        From = activityScheduleFromDateTime,
                        To = activityFrom,
                    };
                    // Example: entered schedule 10:00 with duration 60 and a follow-on at 11:30,
                    // lufts 10 and 5: the gap of 30 exceeds 10 and is charged; a follow-on at
                    // 11:08 leaves a gap of 8 and is not.
                    if (range.Duration > leftMinutes)
                    {
                        ranges.Add(range);
                    }

                    // Looked up on each iteration; SingleOrDefault gives null when the client has
                    // no active anonymous booking stock for this zone and throws if there is more
                    // than one.
                    var bookingTypeStock = client.AccountStocks.OfType<AnonimousBookingAccountStock>().SingleOrDefault(
                        a => a.IsActive && a.StockCategory.Id == zone.Id);
                    // One pay transaction per follow-on booking, dated at the exit time; sp fills
                    // two argument positions.
                    maker.AdditionalBookingPayTransactions(sp, exitTime, bookingAccountStock, sp, bookingTypeStock, isOffline);
                    prevBas = bookingAccountStock;
                }

                // prevBas is non-null here because the list held at least one booking.
                var lastSchedule = prevBas.ActivityBookingInfo.ActivitySchedule;
                var lastRange = new DateRange
                {
                    From = lastSchedule.SafeTo,
                    To = exitTime,
                };
                // Same test as Duration greater than LuftMinutes, using only the last schedule's
                // luft.
                if (lastRange.Duration - lastSchedule.LuftMinutes > 0)
                {
                    ranges.Add(lastRange);
                }
            }

            return ranges;
        }

        /// <summary>
        /// Старые методы совместимости
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="client"></param>
        /// <param name="zone"></param>
        /// <param name="discountSource"></param>
        /// <param name="operationTime"></param>
        /// <param name="isOffline"></param>
        /// <param name="geography"></param>
        /// <param name="activityPlaceId"></param>
        /// <param name="failIfNotEnoughMoney"></param>
        /// <returns></returns>
        public static PaidZoneDecideResult Decide(ServicePoint sp, SuperAccount client, PaidZone zone, SuperAccount discountSource,
                                                  DateTime operationTime, bool isOffline, bool failIfNotEnoughMoney, Geography geography = null, int activityPlaceId = 0, 
                                                  int activityId = 0, bool expectClose = false)
        {
            // Both stay null, so each inner call builds its own maker and validator.
            IDecideExitTransactionMaker maker = null;
            IDecideExitValidator validator = null;

            // The booking path runs only for a non-zero activityId, and its result is returned
            // only when a booking stock was matched; otherwise the classical decision runs.
            // Exceptions from the booking path propagate without fallback.
            if (activityId != 0)
            {
                TransactionStack ts = null;
                // failIfNotEnoughMoney is passed both as itself and as isThrowTerminateException,
                // and ts is null, so the booking path creates its own stack.
                var bookingResult = Decide(sp, client, zone, operationTime, isOffline, geography,
                                           activityPlaceId, activityId, failIfNotEnoughMoney, ts, failIfNotEnoughMoney, maker, validator, expectClose);
                if (bookingResult.BookingAccessType != null)
                {
                    return bookingResult;
                }
            }

            var res = DecideClassical(sp, client, zone, discountSource, operationTime, isOffline, failIfNotEnoughMoney, maker, validator, expectClose);
            return res;
        }

        /// <summary>
        /// Classical exit decision without bookings. It records the exit through ExitZone and lets
        /// abonements cover what they can. The rest is priced by time tariff with a discount
        /// applied, and the balance is checked when failIfNotEnoughMoney is set, before the display
        /// message is built.
        /// </summary>
        public static PaidZoneDecideResult DecideClassical(ServicePoint sp, SuperAccount client, PaidZone zone, SuperAccount discountSource,
                                                  DateTime operationTime, bool isOffline, bool failIfNotEnoughMoney, IDecideExitTransactionMaker maker = null,  IDecideExitValidator validator=null, bool expectClose=false)
        {
            if (operationTime == default(DateTime))
                throw new OperationTimeNotSetException();

            validator = validator ?? new DecideExitValidator(client, sp);
            validator.CheckSpMoneyStock();

            PassLimitTerminator.AssertOfflineActualisation(isOffline, operationTime);
            // Without a separate discount source, discounts are looked up on the client itself.
            discountSource = discountSource ?? client;

            var fromAbonements = PaidZoneAttendantHelper.AttendantAmount4Abonements(client, zone, operationTime);
            var fromMoney = PaidZoneAttendantHelper.AttendantAmount4Money(client, zone, operationTime);

            var res = new PaidZoneDecideResult();

            // Takes the larger of the two attendant amounts; ProcessAbonements overwrites it in
            // the non-attendant branch.
            res.AttendantAmount = fromMoney > fromAbonements ?
                fromMoney : fromAbonements;

            PaidZoneVisit clientVisit, visitOpen;
            PaidZoneTime timeStock, timeOpen;
            validator.DetermineVisitAndTimeStocks(zone, out visitOpen, out clientVisit, out timeOpen, out timeStock);

            // Фиксируем выход из Зоны (открываем время и записываем фиксированные часы)
            var res1 = PaidZoneVisitActivity.ExitZone(sp, zone, client, false,
                operationTime, isOffline, null, res.AttendantAmount, visitOpen, clientVisit);
            // ExitZone returns the updated visit; everything below uses it rather than the visit
            // from the validator.
            var clientVisitUpdated = res1.ClientVisit;
            var isAttendantPass = res1.IsAttendantPass;
            // Used only when no maker is supplied; a caller's maker keeps its own stack.
            var ts = new TransactionStack();
            maker = maker ?? new DecideExitTransactionMaker(ts, sp, client, operationTime, zone, isAttendantPass);

            maker.StartMt(sp, isOffline, null, false);

            DecideClientDiscountResult foundDcr = null;

            // Computed from the updated visit, so an expected exit recorded on it can replace
            // operationTime.
            var selectedExitTime = SetExitTime(zone, clientVisitUpdated, operationTime);

            Category facilityForMoneyPay = zone; // по умолчанию плата производится за зону

            // An attendant pass is priced at zero with no abonement time, and no abonement,
            // discount or balance check runs.
            if (isAttendantPass)
            {
                var visitSec = new TimeSpan(0);
                res.DiscountAmount = 0;
                ZeroPriceContextAndStack(client, clientVisitUpdated.EnterTime, selectedExitTime, zone, out res.PriceContext, out res.PriceStack, visitSec);
            }
            else
            {
                // процессинг абонементов
                DateTime timePaidByAbonements;
                TimingScheduleTime? timingScheduleTime;

                // Besides its out values this fills AbonementSubstracts, VisitDuration,
                // AttendantAmount and AbonementPayedEnd on res.
                ProcessAbonements(client, selectedExitTime, operationTime, zone, clientVisitUpdated, res, out timePaidByAbonements, out facilityForMoneyPay, out timingScheduleTime);

                // True when abonements stop covering before the exit, so money is owed. Example:
                // entry 10:00, abonements cover to 11:30, exit 12:00 give true and visitSec 1:30;
                // coverage to 12:00 gives false.
                var paidBy = timePaidByAbonements < selectedExitTime;
                var visitSec = (TimeSpan)(timePaidByAbonements - clientVisitUpdated.EnterTime);

                // The zero context and stack are set first, so res holds them even when nothing is
                // owed.
                ZeroPriceContextAndStack(client, clientVisitUpdated.EnterTime, selectedExitTime, zone, out res.PriceContext, out res.PriceStack, visitSec);

                res.DiscountAmount = 0;

                if (paidBy)
                {
                    // Prices the whole visit for the facility the abonements chose, shifted by the
                    // abonement-covered span, replacing the zero pair.
                    TimeTariffActivity.Calculate(client, facilityForMoneyPay, SkiObjectsHelper.Currency, clientVisitUpdated.EnterTime,
                    selectedExitTime, visitSec, out res.PriceContext, out res.PriceStack, operationTime, timingScheduleTime);
                    // подбираем скидку
                    var discount = (Discount)discountSource.AccountStocks.FindFirst<Discount>();

                    // Only the first Discount on the discount source is considered.
                    if (discount != null)
                    {
                        var discPC = InitPriceContextActivity.InitPriceContext(client, clientVisitUpdated.EnterTime,
                                                           selectedExitTime, 1, zone, discount.DiscountType,
                                                           visitSec, true, operationTime);
                        // The discount is decided against the price stack already computed above.
                        foundDcr = DiscountClientDecideActivity.DecideClientDiscount(null, discount, sp, client, true, discPC, res.PriceStack);
                        res.DiscountAmount = foundDcr.Amount;
                    }

                    // сохраняем результат всегда, даже если клиент будет отказан в проходе по рассчетам с абонемента
                    if (sp != null)
                    {
                        // The mix-pay split is computed only when there is a service point;
                        // without one, MixPayResult stays unset on this branch.
                        res.MixPayResult = MixPayControllerActivity.CalculateMixPay(
                            operationTime, sp, client, zone, res.PriceStack.Amount, decimal.Zero,
                            decimal.Zero);
                    }

                    // VisitDuration adds the stack's Count on top of what ProcessAbonements added.
                    res.VisitDuration += res.PriceStack.Count;

                    if (failIfNotEnoughMoney)
                    {
                        if (!res.PriceStack.Allow)
                        {
                            throw new NotAllowedByTariffException(Resources.DenaidByTariff, Resources.DenaidByTariff);
                        }

                        var overdraft = res.PriceStack.Overdraft;

                        // When closing is expected, the allowed overdraft becomes the sum of the
                        // client's pledge card amounts instead of the stack's own overdraft.
                        if (expectClose)
                        {
                            var sum = client.GetPledgeCards().Sum(a => a.Item2);
                            overdraft = sum;
                        }

                        // The balance check below uses the zone's MoneyPolitics unchanged, not the
                        // relaxed policy used by the booking path.
                        AccountStock account;
                        // Проверка на доступность баланса с овердрафтом
                        CheckClientMoneyAndBonus.Check(sp, client, zone, operationTime, overdraft, res.PriceStack.Amount,
                                                       zone.MoneyPolitics, out account);
                    }
                }
                else
                {
                    // Abonements cover the whole visit, so the money part is marked payable with
                    // nothing to pay.
                    res.MixPayResult = new CalculateMixPayResult();
                    res.MixPayResult.CanPayMoney = true;
                }
            }

            res.IsAttendantPass = isAttendantPass;
            res.Indication = DecidePaidZoneCommon.GetZoneIndication(client, res);
            // A found discount reaches the message only when the discount decision allowed it.
            var getDiscr = foundDcr != null ? foundDcr.IsAllowed ? foundDcr.FoundClientDiscount : null : null;

            res.MessageToDisplay = DecidePaidZoneCommon.GetMessageToDisplay(
                res, sp, client, zone, getDiscr, operationTime, false, Configuration<GlobalConfiguration, EmptyConfig>.Global.ZonePredicateMinutes, res.IsAttendantPass);

            // With a service point, its PaidZoneTime stock for this zone goes through
            // AssertSpRights after all the pricing above.
            if (sp != null)
            {
                var pzt = sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
                pzt.AssertSpRights(null, sp, client);
            }

            // Money is the access type when payment falls to the zone, which includes attendant
            // passes; otherwise it is the last entry of AbonementSubstracts.
            res.ClassicAccessType = (Category)facilityForMoneyPay is PaidZone
                ? (AccountStock)client.Money
                : res.AbonementSubstracts.Last().Key;

            return res;
        }

        /// <summary>
        /// Snaps the exit to the visit's ExpectedExitTime when the actual time lies within
        /// zone.ExpectedExit of it on either side and the expected time is not before entry.
        /// Example: expected 18:00 with a tolerance of 10 minutes turns 17:52 or 18:07 into 18:00,
        /// while 18:15 stays. Throws if the visit is null.
        /// </summary>
        private static DateTime SetExitTime(PaidZone zone, PaidZoneVisit clientVisit, DateTime operationTime)
        {
            if (clientVisit == null)
                throw new InvalidOperationException("Cток не найден");

            var selectedExitTime = operationTime;

            if (!(clientVisit.ExpectedExitTime == null) && ((operationTime - clientVisit.ExpectedExitTime.Value).Duration() <= zone.ExpectedExit &&
                clientVisit.EnterTime <= clientVisit.ExpectedExitTime.Value))
            {
                selectedExitTime = clientVisit.ExpectedExitTime.Value;
            }
            return selectedExitTime;
        }

        /// <summary>
        /// Abonements are activated only for this calculation, and the activation is undone in
        /// finally even when processing throws; the out values are assigned only on success.
        /// </summary>
        private static void ProcessAbonements(SuperAccount client, DateTime selectedExitTime, DateTime operationTime,
            PaidZone zone, PaidZoneVisit clientVisit, PaidZoneDecideResult res, out DateTime timePaidByAbonements, out Category facilityForMoneyPay, out TimingScheduleTime? timingScheduleTime )
        {
            var abonements = AbonementController.TryActivateAbonements(client, clientVisit.EnterTime, selectedExitTime);

            try
            {
                DateTime timePaidAbon;
                Dictionary<Abonement, decimal> abonementSubstracts;
                Abonement activatedAbonement;
                decimal visitDuration;
                decimal attendantAmount;
                AbonementController.ProcessAbonements(client, zone, clientVisit.EnterTime, selectedExitTime, operationTime,
                    out timePaidAbon, out abonementSubstracts,
                    out activatedAbonement, out visitDuration, out attendantAmount, out timingScheduleTime);

                timePaidByAbonements = timePaidAbon;
                res.AbonementSubstracts = abonementSubstracts;
                res.VisitDuration += visitDuration;

                // An activated abonement switches pricing to its AbonementType; otherwise the zone
                // remains the facility.
                facilityForMoneyPay = activatedAbonement != null ? activatedAbonement.AbonementType : zone;
                // Replaces the larger-of-two attendant amount that DecideClassical set earlier.
                res.AttendantAmount = attendantAmount;
                res.AbonementPayedEnd = timePaidAbon;
            }
            finally
            {
                AbonementController.UndoActivateAbonements(abonements);
            }
        }

        /// <summary>
        /// Builds a zero-amount context for the visit with the abonement-covered span passed
        /// through; enterTime also fills the context's final time argument.
        /// </summary>
        private static void ZeroPriceContextAndStack(SuperAccount client, DateTime enterTime, DateTime selectedExitTime,
            PaidZone paidZone, out PriceContext pc,
            out PriceStack ps, TimeSpan timePaidByAbonement = default(TimeSpan))
        {
            // запускаем нулевой оценщик для выставления полей длительности.
            ps = PriceStack.CreateInstance(true, decimal.Zero);
            pc = InitPriceContextActivity.InitPriceContext(client, enterTime, selectedExitTime, decimal.Zero, paidZone,
                SkiObjectsHelper.Currency, timePaidByAbonement, true, enterTime);
            pc.FixedAmount = decimal.Zero;
        }

    }
}
