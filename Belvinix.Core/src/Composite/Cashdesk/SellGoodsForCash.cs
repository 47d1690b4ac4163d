/*
 * Sells goods for cash to no named client. Inside a master transaction with only the service point
 * account as party, it records the discount, takes the goods from the organisation's count-good
 * stock and puts the computed payment into the organisation's money stock.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Base;
    using Data.Model.Discounts;
    using Data.Model.Seller;

    using Goods;

    using Tarifficators;

    using Transaction;

    public class SellGoodsForCash
    {
        public static void Sell(
            ref TransactionStack ts, DateTime operationTime, decimal countToGet, AccountStock orgMoney, 
            ServicePoint servicePoint, AccountStock orgCountGood, decimal goodPrice, Discount clientDiscount, 
            Discount spDiscount, DiscountSource discountSource, decimal discountAmount, Data.Model.Seller.ICheckDetailId goods = null)
        {
            SuperAccount sa = servicePoint.SuperAccount;

            TransactionController.StartMasterTransaction(ts, servicePoint, sa, null, null, operationTime, false, goods: goods);

            // The discount move result is not used further.
            DiscountActivity.DiscountMoveResult discountMoveResult = DiscountActivity.RegisterDiscountMoving(
                discountSource, DiscountAssignType.Explicit, CheckRightParam.PlaceOnly, spDiscount, clientDiscount, 
                servicePoint, null, discountAmount, null, null, ts, operationTime, false);

            // Goods leave orgCountGood with no destination stock.
            TransactionController.AddToStack(
                ts, servicePoint, TransactionType.OneSided, orgCountGood, null, countToGet, operationTime, false, true);

            decimal moneyToDeposit, moneyToAccount;
            // The total passed in is price times count, for example 100 × 3 = 300, with zero
            // bonus; only moneyToAccount is used afterwards.
            SimpleTarifficatorActivity.CalculateAndValidate(
                goodPrice, countToGet, goodPrice * countToGet, discountAmount, 0.0M, out moneyToDeposit, out moneyToAccount);

            // The computed amount enters orgMoney from no source, which stands for the cash taken.
            TransactionController.AddToStack(
                ts, servicePoint, TransactionType.OneSided, null, orgMoney, moneyToAccount, operationTime, false, true);
        }
    }
}
