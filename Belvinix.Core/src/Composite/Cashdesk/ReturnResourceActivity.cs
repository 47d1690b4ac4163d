/*
 * Takes a rented resource or a booking back at the cash desk. ReturnResource requires a client
 * money stock in the currency and the desk's rights on it, and refuses a keyed locker whose key is
 * still out. It then stacks money from the desk to the client and one unit of the resource from
 * the client back to the desk. ReturnBooking handles the pledge through MoneyPledgeReturn instead.
 * Both queue a database action that deletes the booking span, or closes it when a close time is
 * given. ReturnBooking provides the transaction itself; ReturnResource leaves that to the caller.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;
    using Belvinix.Common.Misc;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Bookings;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Resources;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Transaction;
    using Composite;    

    public class ReturnResourceActivity
    {
        public static void ReturnResource(ServicePoint sp, SuperAccount client, ResourceStockBase returnTo, Currency currency, DateTime operationTime,
                                 BookingSpan bookingSpan, DateTime? closeTime, TransactionStack transactionStack, PriceContext moneyContext, PriceStack moneyStack)
        {
            // Unlike the sale methods, the client account is passed before the desk's account
            // here.
            TransactionController.StartMasterTransaction(transactionStack, sp, client, sp.SuperAccount, null, operationTime);
            var clientMoney = client.FindAccountStockWithPrimaryProperty<Money>(currency);
            if (clientMoney == null)
            {
                throw new TerminateException(Core.Properties.Resources.NoMoneyOnClient, Core.Properties.Resources.NoMoneyOnClient);
            }
            // The desk's matching money stock comes from this rights check and is read below as
            // FoundSpStock.
            var spMoneyStockResult = SellerExtensions.AssertSpRights<Money>(null, clientMoney, sp, client, CheckRightParam.Canceling);

            if (returnTo is Locker)
            {
                var locker = (Locker)returnTo;
                // Only lockers whose type uses keys are checked; the return stops while a key
                // owner is still recorded.
                if (locker.LockerType.UseKeys)
                {
                    if (locker.KeyOwnerId.HasValue)
                    {
                        throw new TerminateException("Не сдан ключ");
                    }
                }
            }

            var spMoneyStock = spMoneyStockResult.FoundSpStock;
            var clientStock = client.FindAccountStockWithPrimaryProperty<ResourceStockBase>(returnTo);

            if (clientStock == null)
            {
                throw new TerminateException(string.Format("У клиента нет стока категории {0}", returnTo.Resource.Name), "Нет стока у клиента");
            }
            // The amount and its price context come from moneyStack, so the refund equals what the
            // caller priced.
            TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, spMoneyStock, clientMoney, moneyStack.Amount, operationTime, false, true, moneyStack, moneyContext);
            // Exactly one unit goes from the client's stock back to returnTo.
            TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, clientStock, returnTo, 1, operationTime);
            if (bookingSpan != null)
            {
                // Without a close time the span is removed outright; with one, CloseSpan trims it.
                if (!closeTime.HasValue)
                {
                    transactionStack.AdditionalDbActions.Add(db => db.Delete(bookingSpan));
                }
                else
                {
                    transactionStack.AdditionalDbActions.Add(db => CloseSpan(db, bookingSpan, closeTime.Value));
                }
            }
        }

        /// <summary>
        /// Ends the span at closeTime by setting both its paid-to and end times to that moment and
        /// zeroing its amount, then updates the row.
        /// </summary>
        static void CloseSpan(DbManager db, BookingSpan span, DateTime closeTime)
        {
            span.PaidTo = closeTime;
            span.To = closeTime;
            span.Amount = 0;
            db.Update(span);
        }

        public static void ReturnBooking(ServicePoint sp, SuperAccount client, ResourceStockBase returnTo, Currency currency, DateTime operationTime,
            BookingSpan bookingSpan, DateTime? closeTime, TransactionStack transactionStack)
        {
            TransactionController.StartMasterTransaction(transactionStack, sp, client, sp.SuperAccount, null, operationTime);
            PriceContext pc;
            PriceStack ps;
            MoneyPledge pl;
            MoneyPledgeDetail pld;
            decimal am;
            MeansOfPay.MoneyPledgeReturn.GetPledge(transactionStack, sp, sp.SuperAccount.Money, returnTo, client, operationTime, false, true, out ps, out pc, out pl, out pld, out am);
            if (bookingSpan != null)
            {
                if (!closeTime.HasValue)
                {
                    transactionStack.AdditionalDbActions.Add(db => db.Delete(bookingSpan));
                }
                else
                {
                    transactionStack.AdditionalDbActions.Add(db => CloseSpan(db, bookingSpan, closeTime.Value));
                }
            }
            // The span action is queued before the transaction is provided.
            TransactionController.ProvideTransaction(transactionStack, false);
        }
    }
}
