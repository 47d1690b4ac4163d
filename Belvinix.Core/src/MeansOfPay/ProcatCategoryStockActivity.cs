/*
 * Moves an amount of a rental category stock from a service point to a client. Execute runs the
 * seller rights check for this stock type with no extra rights parameter. That check resolves the
 * service point's stock and the client's stock, and one double-sided transaction is then queued
 * between them.
 */
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Transaction;

namespace Belvinix.Core.MeansOfPay
{
    public class ProcatCategoryStockActivity
    {
        public static void Execute(
            ServicePoint servicePoint,
            decimal amount,
            TransactionStack tStack,
            ProcatCategoryStock sourceProcatCategoryStock,
            SuperAccount destSuperAccount,
            ProcatCategoryStock destProcatCategoryStock)
        {
            var anotherStocks = SellerExtensions.AssertSpRights(
                typeof(ProcatCategoryStock),
                sourceProcatCategoryStock,
                destProcatCategoryStock,
                servicePoint,
                destSuperAccount,
                CheckRightParam.None);

            // The casts rely on the check returning ProcatCategoryStock objects for this type; the
            // stocks passed in are not used directly, only the ones found.
            var foundSpDestProcatCategoryStock = (ProcatCategoryStock)anotherStocks.FoundSpStock;
            var foundClientDestProcatCategoryStock = (ProcatCategoryStock)anotherStocks.FoundClientStock;

            // This overload gets no operation time, offline flag or pricing.
            TransactionController.AddToStack(
                tStack,
                servicePoint,
                TransactionType.DoubleSided,
                foundSpDestProcatCategoryStock,
                foundClientDestProcatCategoryStock,
                amount);
        }
    }
}
