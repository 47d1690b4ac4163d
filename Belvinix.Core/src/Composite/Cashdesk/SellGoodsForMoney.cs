/*
 * Sells a number of count goods from a service point to a client in one master transaction. The
 * price split is computed first, then the goods move to the client, and then the client payment is
 * recorded with discount, bonuses and the computed money amount. A discount owned by another
 * account makes that account the discount source instead of the client.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Common;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.CountGoods;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Discounts;
    using Data.Model.Seller;

    using Goods;

    using MeansOfPay.ServicePointActivities;

    using Tarifficators;

    using Transaction;

    public class SellGoodsForMoney
    {
        public static void Sell(
            TransactionStack transactionStack, ServicePoint servicePoint, SuperAccount client,
            CountGood servicePointCountGood, decimal count, decimal goodPrice, decimal moneyAmountToPay, 
            decimal discountAmount, decimal bonusAmountToPay, Discount clientDiscount, 
            DiscountSource discountSource, Discount servicePointDiscount, bool canAddBonus,
            decimal bonusAmountToAdd, DateTime operationTime, bool isOffline, Data.Model.Seller.ICheckDetailId goods = null,
            MoneyNotEnoughPolitics moneyPolicy = MoneyNotEnoughPolitics.Exception)
        {
            TransactionController.StartMasterTransaction(
                transactionStack, servicePoint, servicePoint.SuperAccount, client, null, operationTime, isOffline, goods: goods);

            decimal moneyToDeposit, moneyToAccount;
            // This runs before any goods move is queued; only moneyToAccount is passed on to the
            // payment.
            SimpleTarifficatorActivity.CalculateAndValidate(
                goodPrice, count, moneyAmountToPay, discountAmount, bonusAmountToPay, out moneyToDeposit, out moneyToAccount);

            // Goods go from the service point's count-good stock to the client.
            ServicePointCountGoodsActivity.Move(
                transactionStack, servicePoint, client, servicePointCountGood, null, count, operationTime, false, isOffline);

            // Если ребята за свой счет дают
            SuperAccount col = (clientDiscount == null || clientDiscount.Owner.Id > 0 && clientDiscount.Owner.Id == client.Id)
                              ? client
                              : clientDiscount.Owner;

            // moneyPolicy decides what happens when the client's money is short; by default the
            // payment throws.
            ClientPayActivity.ClientPay(
                transactionStack, operationTime, default(DateTime), servicePoint, client, null, null, discountSource: col, 
                spDiscount: servicePointDiscount, clientDiscount: clientDiscount, discountSourceDir: discountSource,
                discountAmount: discountAmount, addBonuses: canAddBonus, bonusAmountToAdd: bonusAmountToAdd,
                bonusAmountToPay: bonusAmountToPay, moneyAmount: moneyToAccount, isOffline: isOffline,
                moneyPolicy: moneyPolicy, abonementSubstracts: null, increaseAbonementLimits: false);
        }
    }
}
