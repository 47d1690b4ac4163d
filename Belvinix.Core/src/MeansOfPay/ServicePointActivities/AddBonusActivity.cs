/*
 * Credits bonuses to a client at a service point. If there is no service-point bonus stock,
 * nothing is checked or queued and the client stock passed in is returned. Otherwise rights are
 * asserted. A nonzero amount is then queued twice: first as a one-sided transaction with no source
 * into the service point's stock, then as a double-sided move from that stock to the client's
 * stock.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Transaction;
    using System;
    public class AddBonusActivity
    {
        public static AssertSpRightsResult<Bonus> Add(TransactionStack tStack, Bonus spStock, Bonus clientStock, ServicePoint sp, SuperAccount client, decimal amount, CheckRightParam checkRightParam, DateTime operationTime, bool isOffline, PriceStack priceStack = null, PriceContext priceContext = null)
        {
            if (spStock == null)
            {
                // FoundSpStock is null in this early result, which is how ClientPay's bonus adding
                // ends when no bonus type is configured.
                return new AssertSpRightsResult<Bonus> { FoundClientStock = clientStock, FoundSpStock = null };
            }
            AssertSpRightsResult<Bonus> result = SellerExtensions.AssertSpRights(spStock, clientStock, sp, client, checkRightParam, null, null);
            if (amount == decimal.Zero)
            {
                // With a zero amount no bonuses move. A client stock that is not yet committed is
                // still queued through a sourceless InsertOrUpdate.
                if (result.FoundClientStock.IsNotCommitted)
                {
                    TransactionController.AddToStack(tStack, sp, TransactionType.InsertOrUpdate, result.FoundClientStock, null, amount, operationTime, isOffline, true, null, null);
                }
                return result;
            }
            // The order matters: the one-sided entry into the service-point stock is queued before
            // the double-sided move takes the same amount out of it to the client.
            TransactionController.AddToStack(tStack, sp, TransactionType.OneSided, null, result.FoundSpStock, amount, operationTime, isOffline, true, priceStack, priceContext);
            TransactionController.AddToStack(tStack, sp, TransactionType.DoubleSided, result.FoundSpStock, result.FoundClientStock, amount, operationTime, isOffline, true, priceStack, priceContext);
            return result;
        }
    }
}
