/*
 * Returns a card at a cashdesk inside one master transaction. The card is moved back with the
 * Return operation, and the money stock that move yields feeds the pledge calculation. The
 * resulting pay sum is then transferred from the organization's money stock to the client's. Each
 * step consumes the previous step's output, so the order cannot change.
 */
namespace Belvinix.Core.Composite.Cashdesk.Internals
{
    using System;

    using Belvinix.Common.Misc.Extensions.System;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Goods;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;

    using Geography = Belvinix.Core.Data.Model.Misc.Geography;

    public class ReturnCardActivityInternal
    {
        public static void Return(
            TransactionStack ts, 
            ServicePoint sp, 
            SuperAccount client, 
            SuperAccount orgSuperAccount,
            Card catd,
            Money orgMoney, 
            Money clientMoney, 
            DateTime operationTime,
            bool isOffline,
            Geography place = null)
        {
            // An unset time (default DateTime) is replaced with the current time, so every later
            // step is stamped with the same moment.
            if (operationTime == default(DateTime))
            {
                operationTime = DateTimeExtensions.Now;
            }

            // The stack's current place is set before the master transaction is opened with that
            // same place.
            ts.CurrentPlace = place;
            TransactionController.StartMasterTransaction(
                ts,
                sp, 
                client,
                orgSuperAccount,
                place, 
                operationTime,
                false);
            decimal sellQuality;
            // The money stock returned here is what the pledge calculation works from.
            var cardMoney = CardActivity.Move(
                ts,
                sp,
                catd, 
                CardOperation.Return,
                orgSuperAccount,
                -1,
                operationTime,
                isOffline,
                out sellQuality);
            PriceStack priceStack;
            PriceContext priceContext;
            MoneyPledge pledge;
            MoneyPledgeDetail pledgeDetail;
            decimal paySum;
            MoneyPledgeReturn.GetPledge(
                ts,
                sp,
                orgMoney,
                cardMoney,
                client,
                operationTime,
                isOffline,
                true,
                out priceStack,
                out priceContext,
                out pledge,
                out pledgeDetail,
                out paySum);
            // The amount transferred is the pledge pay sum. For example, a pay sum of 500 moves
            // 500 from orgMoney to clientMoney.
            MoneyTransferActivity.Transfer(
                sp,
                typeof(Money),
                orgMoney,
                clientMoney,
                client,
                ts,
                paySum,
                operationTime: operationTime,
                isOffline: isOffline);
        }
    }
}
