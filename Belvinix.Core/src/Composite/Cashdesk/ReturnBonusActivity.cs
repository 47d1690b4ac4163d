/*
 * Records a bonus return on the given stack. It starts the master transaction, registers the bonus
 * move between the service point's and the client's bonus stocks with the canceling rights check,
 * and then adds a one-sided entry for the same amount on the service point's bonus stock.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Misc;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Transaction;

    public class ReturnBonusActivity
    {
        public static void Return(TransactionStack ts, DateTime operationTime, ServicePoint servicePoint, SuperAccount client, Bonus servicePointBonus, Bonus clientBonus, decimal amount,
                                 bool isOffline, Geography place)
        {
            TransactionController.StartMasterTransaction(ts, servicePoint, servicePoint.SuperAccount, client, place, operationTime, isOffline, null);

            // The resource sale makes this same call with the flag set to false; here it is true.
            MeansOfPay.ServicePointActivities.PayBonusActivity.RegisterBonusMove(ts, servicePointBonus, clientBonus, servicePoint, client, amount, true, CheckRightParam.Canceling, operationTime, isOffline);
            TransactionController.AddToStack(ts, servicePoint, TransactionType.OneSided, servicePointBonus, null, amount, operationTime, isOffline);
        }
    }
}
