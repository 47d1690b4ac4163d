/*
 * Sells a resource at the cash desk in one of two ways. In usual booking mode it creates or
 * extends a booking span, takes a money pledge for the booked spot, and queues a booking update on
 * the stack. In other modes it moves discounts, the resource, bonuses and money between the desk
 * and the client, using one-sided entries when there is no client. It then prepares the span
 * through PrepareBookingInternal, which queues an insert or update of the booking. Both paths
 * return null when there is no start date or the resource cannot be booked.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using System.Linq;
    using BLToolkit.Data;
    using Belvinix.Common;
    using Belvinix.Common.Misc;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Bookings;
    using Belvinix.Core.Data.Model.Discounts;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Resources;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Goods;
    using Belvinix.Core.MeansOfPay;
    using Composite;
    using Belvinix.Common.Misc.JetBrains.Annotations;
    using Properties;
    using Transaction;

    public class SellResourceActivity
    {
        public static BookingSpan Sell([NotNull] TransactionStack ts, [NotNull] ServicePoint cashDesk, [CanBeNull] SuperAccount client, [NotNull] ResourceStockBase resource,
                                         decimal price, [CanBeNull] Discount discount, bool isClientDiscount, decimal discountAmount, [CanBeNull] BonusType bonusType, bool canAddBonus, bool canPayBonus, decimal bonusAdd, decimal bonusPay,
                                         DateTime? from, DateTime? to,
                                         DateTime? paidTo, PriceContext pc,
                                         BookingSpan span, DateTime operationTime, BookingMode bookingMode, ICheckDetailId goods = null)
        {
            var desk = cashDesk;
            Discount spDiscount = null;
            if (discount != null)
            {
                // The desk's discount is the first one whose type equals the given discount's
                // type; if there is no match it stays null.
                spDiscount =
                    desk.FindAll<Discount>().Where(d => d.DiscountType.Equals(discount.DiscountType)).FirstOrDefault();
            }

            Bonus spBonus = null, clientBonus = null;
            if (bonusType != null)
            {
                spBonus = desk.FindAll<Bonus>().Where(d => d.BonusType.Equals(bonusType)).FirstOrDefault();
                // The client bonus lookup is skipped when there is no client.
                clientBonus = client == null ? null : client.FindAll<Bonus>().Where(a => a.BonusType.Equals(bonusType)).FirstOrDefault();
            }

            var spMoney = desk.FindFirst<Money>();
            var clientMoney = client == null ? null : client.FindFirst<Money>();

            var discountSource = discount == null ? DiscountSource.None :
                 isClientDiscount ? DiscountSource.ClientStock : DiscountSource.None;


            TransactionController.StartMasterTransaction(ts, cashDesk, cashDesk.SuperAccount, client, null, operationTime, goods: goods);

            if (bookingMode == BookingMode.Usual)
            {
                // In usual mode these null returns come after the master transaction has started
                // but before any entry is stacked.
                if (!from.HasValue)
                {
                    return null;
                }
                if (!resource.CanBook)
                {
                    return null;
                }

                // An existing span is extended: its ends are replaced and the price is added, so
                // an amount of 200 with a price of 50 becomes 250.
                if (span != null)
                {
                    span.PaidTo = paidTo;
                    span.To = to;
                    span.Amount += price;
                }
                else
                {
                    var newBooking = ResourceBookingHelper.GetStartBooking(resource, from.Value, out span);
                    // A false result from GetStartBooking stops the sale with a terminate
                    // exception.
                    if (!newBooking)
                    {
                        throw new TerminateException(Resources.SellResourceActivity_UnableToCreateBooking, Resources.SellResourceActivity_UnableToCreateBooking);
                    }
                    if (client != null)
                    {
                        // The rights check supplies the client's stock for this resource, which is
                        // stored on the new span.
                        var rightsResult = SellerExtensions.AssertSpRights(resource.GetType(), (AccountStock)resource, null, cashDesk, client);
                        span.ClientAccountStock = rightsResult.FoundClientStock;
                    }
                    span.PaidTo = paidTo;
                    span.To = to;
                    span.Amount = price;
                }

                // The pledge covers the full price and is taken against the desk account's money
                // for the booking target's account stock.
                var spot = (span.Booking.Target as AccountStock);
                var amount = price;
                var money = cashDesk.SuperAccount.Money;

                MoneyPledge pledge;
                MoneyPledgeDetail pledgeDetail;

                MoneyPledgeGiveOut.GetPledge(cashDesk, money, spot, operationTime, amount, client, ts, null, pc, out pledge, out pledgeDetail);

                var booking = span.Booking;
                // The booking update is queued as an additional database action instead of being
                // run here.
                ts.AdditionalDbActions.Add(db => BookingAccessor.CreateInstance().Update(db, booking));
            }
            else
            {
                // The client's money amount is read before the moves so that a change can be
                // detected afterwards.
                var oldusAmount = client == null ? 0 : client.MoneyAmount;

                // проверим дискаунты
                DiscountActivity.RegisterDiscountMoving(discountSource, DiscountAssignType.Explicit, CheckRightParam.Canceling, spDiscount, discount, cashDesk, client, discountAmount, null, null, ts, operationTime, false);

                AccountStock clientResource = null;

                if (client == null)
                {
                    // Without a client, the resource stock is the source of one entry and the
                    // desk's money stock the target of the other.
                    TransactionController.AddToStack(ts, cashDesk, TransactionType.OneSided, resource, null, 1, operationTime);
                    TransactionController.AddToStack(ts, cashDesk, TransactionType.OneSided, null, spMoney, price, operationTime);
                }
                else
                {
                    var clientResourceResult = SellerExtensions.AssertSpRights(resource.GetType(), (AccountStock)resource, null, cashDesk, client);
                    clientResource = clientResourceResult.FoundClientStock;

                    TransactionController.AddToStack(ts, cashDesk, TransactionType.DoubleSided, resource, clientResource, 1, operationTime);

                    if (canAddBonus)
                    {
                        var spAddBonusResult = MeansOfPay.ServicePointActivities.AddBonusActivity.Add(ts, spBonus, clientBonus, cashDesk,
                            client, bonusAdd, CheckRightParam.CheckSource, operationTime, false);

                        var foundClientBonusStock = spAddBonusResult.FoundClientStock;
                        // When the bonus add returns a client bonus stock other than the one
                        // looked up, the bonus payment that follows uses it.
                        if (clientBonus != foundClientBonusStock)
                        {
                            clientBonus = foundClientBonusStock;
                        }
                    }

                    if (canPayBonus)
                    {
                        MeansOfPay.ServicePointActivities.PayBonusActivity.RegisterBonusMove(ts, spBonus, clientBonus, cashDesk, client, bonusPay, false, CheckRightParam.Canceling, operationTime, false);
                    }

                    // The price moves between the client and desk money stocks with
                    // MoneyNotEnoughPolitics.Exception and the CheckSource rights check.
                    ServicePointMoneyActivity.RegisterMoneyMove(ts, spMoney, clientMoney, cashDesk, client, price, 0, CheckRightParam.CheckSource, MoneyNotEnoughPolitics.Exception, true, operationTime, false);
                }

                var nowClientMoneyAmount = client == null ? 0 : client.MoneyAmount;

                if (span != null)
                {
                    // A usual-mode span is switched to bonus booking when the client's money
                    // amount changed during the moves, for example from 500 before to 450 after.
                    if (span.BookingMode == BookingMode.Usual)
                    {
                        if (nowClientMoneyAmount != oldusAmount)
                        {
                            span.BookingMode = BookingMode.BonusBooking;
                        }
                    }
                }

                // The entries above are already stacked, even when this returns null for a missing
                // start date or a resource that cannot be booked.
                span = PrepareBookingInternal(clientResource, client, span, ts, pc, resource, from, paidTo, to, price);
            }

            return span;
        }

        /// <summary>
        /// Builds or extends the span like the usual-mode branch, but it takes the client stock
        /// from the caller and copies price-context tags onto a new span that has none.
        /// </summary>
        private static BookingSpan PrepareBookingInternal([CanBeNull] AccountStock clientAStock, SuperAccount client, [CanBeNull] BookingSpan settedSpan, TransactionStack ts, PriceContext pc, ResourceStockBase resourceCount, DateTime? dateFrom, DateTime? paidTo, DateTime? to, decimal price)
        {
            BookingSpan span;

            if (!dateFrom.HasValue)
            {
                return null;
            }

            if (!resourceCount.CanBook)
            {
                return null;
            }

            if (settedSpan != null)
            {
                span = settedSpan;
                span.PaidTo = paidTo;
                span.To = to;
                span.Amount += price;
            }
            else
            {
                var newBooking = ResourceBookingHelper.GetStartBooking(resourceCount, dateFrom.Value, out span);
                if (!newBooking)
                {
                    throw new TerminateException(Resources.SellResourceActivity_UnableToCreateBooking, Resources.SellResourceActivity_UnableToCreateBooking);
                }

                // With no client, the span gets no client stock even if one is passed.
                if (client != null)
                {
                    span.ClientAccountStock = clientAStock;
                }

                // берем теги из контекста и добавляем в букинг
                if (pc != null && span.Tags.Count == 0)
                {
                    // Tags are copied only onto a new span that has no tags, and only when a price
                    // context is given.
                    foreach (var priceContextTag in pc.Tags)
                    {
                        span.Tags.Add(new BookingSpanTag(priceContextTag));
                    }
                }

                span.PaidTo = paidTo;
                span.Amount = price;
                span.To = to;
            }

            settedSpan = span;
            Action<DbManager> insertOrUpdate =
                 db => ResourceBookingHelper.InsertOrUpdate(db, span.Booking);
            ts.AdditionalDbActions.Add(insertOrUpdate);

            return settedSpan;
        }
    }
}
