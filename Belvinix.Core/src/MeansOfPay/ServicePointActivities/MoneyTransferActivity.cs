/*
 * Queues a transfer of an amount from one money holder to another at a service point. The single
 * static method resolves the destination account stock through the rights check, optionally checks
 * the source balance, then adds a double-sided entry to the caller's transaction stack.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.CheckRights;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Transaction;
    using Belvinix.Core.Transaction.Terminators;
    using System;
    using Belvinix.Core.MeansOfPay;
    public class MoneyTransferActivity
    {
        /// <summary>
        /// The rights check runs first and chooses the destination stock. The balance check happens
        /// only when asked, and isStackCheck decides whether queued entries count toward it.
        /// </summary>
        public static void Transfer(ServicePoint sp, Type accountStockType, Money source, Money dest, SuperAccount destSuperAccount, TransactionStack ts, decimal amount, DateTime operationTime, bool isStackCheck = false, PriceContext priceContext = null, PriceStack priceStack = null, bool isOffline = false, bool isCheckMoneyEnough = false, CheckRightParam checkRightParam = CheckRightParam.Decent)
        {
            // The entry below is posted to the stock returned here, not to dest itself.
            AccountStock destStockToLook = CheckRightActivity.CheckRight(source, dest, destSuperAccount, checkRightParam);
            if (isCheckMoneyEnough)
            {
                // Only amount is passed as the figure checked against source.
                MoneyEnoughTerminator.AssertStockEnough(source, 0M, amount, 0M, isStackCheck, ts, false, null);
            }
            // The caller's operationTime and offline flag go on the entry, and the optional price
            // arguments are passed along unchanged, including when null.
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, source, destStockToLook, amount, operationTime, isOffline, true, priceStack, priceContext);
        }
    }
}
