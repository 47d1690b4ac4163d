/*
 * Pays a client's deposited money out as cash at a service point. It first opens a master
 * transaction between the service point and the client, with the service point's own account as
 * the other party. It then registers the money move from the client's money stock. Finally it adds
 * a one-sided entry for the stock and amount that the move reports for giving out.
 */
namespace Belvinix.Core.Composite.Cashdesk.Internals
{
    using System;

    using Belvinix.Common;
    using Belvinix.Common.Misc.Extensions;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;
    using Belvinix.Core.Transaction;
    using Belvinix.Core.Tarifficators;
    using Belvinix.Core.Data.Model.Seller;

    using Geography = Belvinix.Core.Data.Model.Misc.Geography;

    public class ReturnDepositToCashInternal
    {
        public static void Return(TransactionStack transactionStack, 
            SuperAccount client,
            ServicePoint servicePoint,
            Money clientMoney,
            decimal amount,
            MoneyNotEnoughPolitics moneyNotEnoughPolitics,
            DateTime operationTime,
            bool isOffline = false,
            Geography place = null,
            ICheckDetailId goods = null)
        {
            var accountStock = client.FindFirst<Money>();
            // If the client has no Money stock, or the amount is zero, the method returns before a
            // master transaction is opened, so the stack is left untouched.
            if (accountStock == null || amount == decimal.Zero)
            {
                return;
            }

            
            TransactionController.StartMasterTransaction(
                transactionStack,
                servicePoint, 
                client,
                servicePoint.SuperAccount,
                place,
                operationTime, 
                isOffline,
                goods: goods);
            // Overdraft is zero here. The returned object supplies both the stock to give money
            // from and the amount, and the next step needs both.
            var moneyForGiveOut = ServicePointMoneyActivity.RegisterMoneyMove(
                transactionStack,
                null,
                clientMoney,
                servicePoint,
                client, 
                amount,
                decimal.Zero,
                CheckRightParam.CheckDest,
                moneyNotEnoughPolitics,
                true,
                operationTime,
                isOffline);
            // OneSided with a null second stock records the give-out against a single stock only.
            TransactionController.AddToStack(
                transactionStack,
                servicePoint,
                TransactionType.OneSided,
                moneyForGiveOut.StockForGiveMoney,
                null,
                moneyForGiveOut.MoneyAmountToTake,
                operationTime: operationTime,
                isOffline: isOffline);
        }
    }
}
