/*
 * Moves bonuses from one stock to another account's bonus stock. A rights check on the target
 * account resolves the destination stock, and the transfer is then queued as a double-sided
 * transaction for the given amount.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.CheckRights;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Transaction;
    using System;
    public class BonusTransferActivity
    {
        public static void Transfer(TransactionStack transactionStack, ServicePoint sp, Bonus bonusFrom, Bonus bonusTo, SuperAccount destSuperAccount, CheckRightParam checkRightParam, decimal amount, DateTime operationTime, bool isOffline)
        {
            // The destination is the stock returned by CheckRight, not necessarily bonusTo as
            // passed in.
            Bonus destStockToLook = CheckRightActivity.CheckRight<Bonus>(bonusFrom, bonusTo, destSuperAccount, checkRightParam);
            TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, bonusFrom, destStockToLook, amount, operationTime, isOffline, true, null, null);
        }
    }
}
