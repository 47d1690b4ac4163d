/*
 * Decides whether a client may enter a paid zone and builds the result that carries the
 * transactions, price, message and display indication. The booking overload first looks for a
 * confirmed booking that matches a current activity schedule. If it finds none, it tries to sell a
 * facility for an active booking whose schedule window contains the operation time. The general
 * overload tries that booking path first when an activity id is given. Otherwise it prices the
 * stay from abonement usage, time tariffs and an optional discount, after an entry check through
 * PaidZoneVisitActivity.EnterZone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite.Procat;
using Belvinix.Core.Composite.Stirrup.Determination.Helpers;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using DordaRex;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
    public class DecidePaidZoneEnter
    {
        /// <summary>
        /// Booking-based decision: a null result from assertFunc means the condition did not fire
        /// and work continues, while a non-null stub is returned at once.
        /// </summary>
        public static PaidZoneDecideResult Decide(
            ServicePoint sp, SuperAccount client, DateTime operationTime, bool isOffline,
            Geography geography, int placeId, int activityId, PaidZone zone,
            TransactionStack externalTs = null,
            bool isThrowTerminateException = true)
        {
            TransactionController.ValidateSoftwareLicense();
            Contract.Requires<ArgumentNullException>(sp != null, "sp");
            Contract.Requires<ArgumentNullException>(client != null, "client");

            // A default operation time is replaced by the current time here, whereas the other
            // overload throws on it.
            if (operationTime == default(DateTime))
                operationTime = DateTimeExtensions.Now;

            Contract.Requires<Exception>(zone != null, "Не найдена платная зона");

            ZoneFullException zoneFullException;
            if (PaidZoneVisitActivity.IsZoneFullExcludeStuff(zone, client, out zoneFullException))
                throw zoneFullException;

            var zoneId = zone.Id;

            // Only schedules for this activity and zone at the operation time are considered; with
            // none, the no-activity stub or exception ends the decision.
            var activitySchedules = DecidePaidZoneCommon.GetActivitySchedules(activityId, zoneId, operationTime);

            var assertFunc = DecidePaidZoneCommon.DefineAssertFunction(isThrowTerminateException);

            var noActivityMsg = MessageHelper.NoActivity();
            PaidZoneDecideResult stub = assertFunc(() => activitySchedules.Count == 0, new TerminateException(noActivityMsg, noActivityMsg, false));
            if (stub != null)
                return stub;

            var attendantAmount = 0m;

            // The service point's zone-visit stock is the source of the entry movement, and the
            // client's matching stock, found through the rights check, is its target.
            var zoneStock = sp.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(zone);
            var clientZoneStock = zoneStock.AssertSpRights(null, sp, client).FoundClientStock;
            stub = assertFunc(() => clientZoneStock.IsNotCommitted, null);
            if (stub != null)
                return stub;

            var bookings = client.FindAll<BookingAccountStock>();

            // The same dictionary instance is passed to every PlaceIsParentForPlace call in the
            // query below.
            var leafs = new Dictionary<int, List<Place>>();

            // The confirmed-status filter is lazy and only runs when FirstOrDefault ends the join
            // below.
            var time = operationTime;
            var bookingx = bookings.Where(a => (a.GetStatus(time) == ActivityBookingInfoStatus.Confirmed));

            // Pairs confirmed bookings with the current schedules by schedule id, keeps pairs
            // whose schedule place is a parent of the booked place, and takes the first booking.
            var bookingAccessType = bookingx
                .Join(activitySchedules, b => b.ActivityBookingInfo.ActivitySchedule.Id, s => s.Id, (b, s) => new { b, s })
                .Where(a => DecidePaidZoneCommon.PlaceIsParentForPlace(a.s.Place.Id, a.b.ActivityBookingInfo.Place.Id, leafs))
                .Select(a => a.b).FirstOrDefault();

            BookingAccountStock accessType = null;

            // Every transaction of this decision goes into this stack, either the caller's or a
            // new one, and it is handed back in the result.
            var transactionStack = externalTs ?? new TransactionStack();

            var isAttendantPass = false;

            // если есть подтверждённая бронь на текущий момент
            if (bookingAccessType != null)
            {
                // The master transaction is started before one unit is moved double-sided from the
                // service point's zone stock to the client's.
                attendantAmount = PaidZoneAttendantHelper.GetAttendantAmount(bookingAccessType, zoneId);
                TransactionController.StartMasterTransaction(transactionStack, sp, sp.SuperAccount, client, operationTime: operationTime, isOffline:isOffline);
                TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, zoneStock, clientZoneStock, 1, operationTime: operationTime);
                accessType = bookingAccessType;
            }
            else
            {
                // Active bookings for this zone whose schedule window contains the operation time,
                // with LuftedFrom inclusive and SafeTo exclusive; for example, a window from 10:00
                // to 12:00 matches 10:00 but not 12:00.
                var freeFacilityBookings = bookings
                                            .Where(a => a.ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.Active)
                                            .Where(a => a.ActivityBookingInfo.ActivitySchedule.Activity.Good.Id == zoneId)
                                            .Where(a => a.ActivityBookingInfo.ActivitySchedule.LuftedFrom <= operationTime)
                                            .Where(a => a.ActivityBookingInfo.ActivitySchedule.SafeTo > operationTime)
                                            .ToList();

                if (freeFacilityBookings.Count > 0)
                {
                    var ick = new BookingTransferController();
                    // Each booking is tried on its own stack, so a failed attempt leaves the main
                    // stack untouched. The first attempt that yields an access type merges its
                    // transactions and extra database actions, and the loop stops there.
                    foreach (var b in freeFacilityBookings)
                    {
                        try
                        {
                            var ts = new TransactionStack();
                            var returnValue = ick.DecideSellFacilityForBooking(
                                ts, sp, operationTime, isOffline, geography,
                                activityId, placeId, zoneId, b,
                                ActivityBookingInfoStatus.Confirmed);
                            if (returnValue.AccessType != null)
                            {
                                accessType = returnValue.AccessType;
                                transactionStack.AddRange(ts);
                                transactionStack.AdditionalDbActions.AddRange(ts.AdditionalDbActions);
                                break;
                            }
                        }
                        catch (TerminateException) { }
                    }
                }
            }
            if (accessType != null)
            {
                try
                {
                    // The client stock must take the client plus attendants; for example, 2
                    // attendants give 3. On the sell-facility path attendantAmount is still 0, so
                    // the total is 1.
                    decimal attendantAmountTotal = 1 + attendantAmount;
                    MoveAmountChecker.CheckTo(clientZoneStock, attendantAmountTotal, 1);
                    
                }
                catch (Exception ex)
                {
                    // Any failure of the amount check is reported as already being in the zone,
                    // with the original exception kept as inner.
                    throw new TerminateException(MessageHelper.AlreadyInZone(), 
                        MessageHelper.AlreadyInZone(), false, ex);
                }
                // пропускает(отпускает)
                if (PaidZoneVisitActivity.IsAttendantPassOnEnter(attendantAmount, clientZoneStock))
                    isAttendantPass = true;
                else
                    clientZoneStock.EnterTime = operationTime;
            }

            var noBookingMsg = MessageHelper.NoBooking();
            stub = assertFunc(() => accessType == null, new TerminateException(noBookingMsg, noBookingMsg, false));
            if (stub != null)
                return stub;

            var stock = accessType.ActivityBookingInfo;
            var msg = MessageHelper.BookingPay(stock.ActivitySchedule, stock.Place);

            // The booking result carries a zero-amount price stack, and its indication comes from
            // the access type's stock category cast to IIndicate.
            var returnResult = new PaidZoneDecideResult
                                   {
                                       AttendantAmount = attendantAmount,
                                       IsAttendantPass = isAttendantPass,
                                       BookingAccessType = accessType,
                                       TransactionStack = transactionStack,
                                       PriceStack = PriceStack.CreateInstance(true, 0m), 
                                       MessageToDisplay = msg,
                                       Indication = ((IIndicate)accessType.StockCategory).Indicator
                                   };
             

            return returnResult;
        }

        /// <summary>
        /// General decision: abonement usage, time tariffs, an optional discount and a money check.
        /// </summary>
        public static PaidZoneDecideResult Decide(
            ServicePoint sp,
            SuperAccount client,
            PaidZone zone,
            SuperAccount discountSource,
            DateTime operationTime,
            bool isOffline,
            bool failIfNotEnoughMoney,
            Geography geography = null,
            int placeId = 0,
            int activityId = 0)
        {
            // booking based decision, if appropriate. Return, if it's done, otherwise go through regular algorithm
            if (activityId != 0)
            {
                // failIfNotEnoughMoney is passed in the isThrowTerminateException position. A
                // result with a booking access type is returned as is; otherwise the regular
                // algorithm runs.
                var returnVal = Decide(sp, client, operationTime, isOffline, geography, placeId, activityId, zone, null, failIfNotEnoughMoney);

                if (returnVal.BookingAccessType != null)
                    return returnVal;
            }

            TransactionController.ValidateSoftwareLicense();

            var retval = new PaidZoneDecideResult();

            if(operationTime == default(DateTime))
                throw new OperationTimeNotSetException();

            var moneyStock = sp.Money;

            if (moneyStock == null)
                throw DecidePaidZoneCommon.GetSpHasNoMoneyStockErr();

            // The offline check runs before any pricing, and the discount source falls back to the
            // client itself.
            PassLimitTerminator.AssertOfflineActualisation(isOffline, operationTime);
            discountSource = discountSource ?? client;

            DateTime endTime;
            Category foundAccessType;
            TimingScheduleTime? chargeAt;

            // The planned end of the stay; for example, 10:00 plus an expected 2 hours gives
            // 12:00.
            var fullEndTime = operationTime + zone.ExpectedTimeInZone;

            // Fills endTime, the access type, the charge time, and fields of retval;
            // AttendantAmount and AbonementSubstracts are read from retval further down.
            DecidePaidZoneCommon.CalculateAbonementUsage(client, zone, operationTime, fullEndTime,
                                                         retval, out endTime, out foundAccessType,
                                                         out chargeAt);

            var attAmount = retval.AttendantAmount;
            var attMoneyAmount = PaidZoneAttendantHelper.AttendantAmount4Money(client, zone, operationTime);
            // The larger of the abonement and money attendant amounts is kept; for example, 1 and
            // 2 give 2.
            retval.AttendantAmount = attMoneyAmount > attAmount ? attMoneyAmount : attAmount;

            var zoneTime = sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);

            if (zoneTime == null)
                throw new RightNotExistException("У точки обслуживание нет права работать с зоной", "Нет права у Т.О.");

            zoneTime.AssertSpRights(null, sp, client);

            // The entry is run with isAllowChanges false and no transaction stack. Its new
            // operation time replaces operationTime for all later pricing and messages.
            var visitResult = PaidZoneVisitActivity.EnterZone(sp, zone, client,
                                                              isAllowChanges: false,
                                                              ts: null,
                                                              operationTime: operationTime,
                                                              isOffline: isOffline,
                                                              attendantAmount: retval.AttendantAmount);

            var isAttendantPass = visitResult.IsAttendantPass;

            operationTime = visitResult.NewOperationTime;

            retval.IsAttendantPass = isAttendantPass;
            retval.OperationTime = operationTime;
            retval.PriceStack = PriceStack.CreateInstance(true, 0m);

            DecideClientDiscountResult discResult = null;

            // An attendant pass skips pricing and keeps the zero price stack set above.
            if (!isAttendantPass)
            {
                var usedAbonements = retval.AbonementSubstracts;
                var hasAbonementUse = usedAbonements.Count > 0;
                // Pricing runs when abonements end before the planned end or none were used. For
                // example, endTime 11:00 against fullEndTime 12:00 with operationTime 10:00 gives
                // a timeToCount of 1 hour.
                if (endTime < fullEndTime || !hasAbonementUse)
                {
                    var timeToCount = endTime - operationTime;
                    PriceContext pctx;
                    PriceStack stack;
                    // Abonement is listed before money as an allowed payment method for the
                    // tariff.
                    var methodList = new List<BookingPayMethod> {
                                                        BookingPayMethod.Abonement,
                                                        BookingPayMethod.Money,
                                                       };
                    TimeTariffActivity.Calculate(client, foundAccessType, null, operationTime,
                                                 fullEndTime,
                                                 timeToCount, out pctx, out stack, operationTime, chargeAt, true, methodList);

                    // Only the first discount of the discount source is considered, and the
                    // discount amount is set only when one exists.
                    var discountReplacing = discountSource.FindFirst<Discount>();

                    if (discountReplacing != null)
                    {
                        discResult = DiscountClientDecideActivity.DecideClientDiscount(null, discountReplacing,
                                                                                       sp, client, true, pctx, stack
                        );
                        retval.DiscountAmount = discResult.Amount;
                    }

                    retval.PriceStack = stack;
                    retval.PriceContext = pctx;
                    // VisitDuration grows by the number of entries in the price stack.
                    retval.VisitDuration += stack.Count;

                    if (failIfNotEnoughMoney)
                    {
                        // Checks the client's money against the stack's overdraft and amount, and
                        // only when failIfNotEnoughMoney is set.
                        MoneyEnoughTerminator.AssertStockEnough(
                        client.Money, stack.Overdraft, stack.Amount, 0m, false, null, true);
                    }
                }
            }

            retval.Indication = DecidePaidZoneCommon.GetZoneIndication(client, retval);

            // The discount reaches the display message only when the discount decision allowed it.
            Discount discount = discResult != null && discResult.IsAllowed ? discResult.FoundClientDiscount : null;

            // Money is the access type when the found access type is the zone itself; otherwise
            // the key of the last abonement substract is used.
            retval.ClassicAccessType = foundAccessType is PaidZone ? 
                   (AccountStock)client.Money :
                   retval.AbonementSubstracts.Last().Key;
            retval.MessageToDisplay = DecidePaidZoneCommon.GetMessageToDisplay(retval,
                   sp, client, zone, discount, operationTime, true, Configuration.Global.ZonePredicateMinutes, retval.IsAttendantPass);

            return retval;
        }
    }
}
