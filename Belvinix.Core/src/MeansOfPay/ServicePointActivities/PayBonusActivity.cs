/*
 * Pays with bonuses. When both bonus stocks exist, it asserts rights, can check the client's
 * balance, and queues a double-sided move from the client's stock to the service point's. If
 * either stock is null, nothing is checked or queued and the inputs are returned.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Properties;
    using Belvinix.Core.Transaction;
    using Belvinix.Core.Transaction.Terminators;
    using System;
    public class PayBonusActivity
    {
        public static AssertSpRightsResult<Bonus> RegisterBonusMove(TransactionStack stack, Bonus spBonus, Bonus clientBonus, ServicePoint sp, SuperAccount client, decimal amount, bool checkEnough, CheckRightParam checkRightParam, DateTime operationTime, bool isOffline, PriceStack priceStack = null, PriceContext priceContext = null)
        {
            if ((spBonus != null) && (clientBonus != null))
            {
                AssertSpRightsResult<Bonus> result = SellerExtensions.AssertSpRights(spBonus, clientBonus, sp, client, checkRightParam, null, null);
                // With checkEnough set, the client stock is checked against the amount before
                // queuing. The stack and the localized bonus label are passed to the check.
                if (checkEnough)
                {
                    MoneyEnoughTerminator.AssertStockEnough(clientBonus, decimal.Zero, amount, decimal.Zero, true, stack, false, Belvinix.Core.Properties.Resources.PayBonusActivity_RegisterBonusMove_Bonus);
                }
                // The direction is client to service point, the reverse of the second move in
                // AddBonusActivity.
                TransactionController.AddToStack(stack, sp, TransactionType.DoubleSided, result.FoundClientStock, result.FoundSpStock, amount, operationTime, isOffline, true, priceStack, priceContext);
                return result;
            }
            // Reached when either stock is null, with no rights check and no transaction.
            return new AssertSpRightsResult<Bonus> { FoundClientStock = clientBonus, FoundSpStock = spBonus };
        }
    }
}
