/*
 * Builds one cash deposit to a client account as a master transaction on the given stack,
 * optionally with bonus. The service point's money stock is credited from outside, then the same
 * amount is registered as moving to the client account. A call with zero money and zero bonus
 * moves nothing and only makes sure the client's money stock is persisted.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Common;
    using Common.Misc;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Seller;

    using MeansOfPay;
    using MeansOfPay.ServicePointActivities;

    using Transaction;

    public class AddToDeposit
    {
        public static void Add(
                TransactionStack transactionStack, ServicePoint servicePoint,
                SuperAccount sAccountTo, Money servicePointMoney, decimal amount, CheckRightParam moneyCheckRight,
                DateTime operationTime, bool canAddBonus = false, Bonus servicePointBonus = null, decimal bonusAmount = 0, 
                Data.Model.Seller.ICheckDetailId goods = null)
        {
            // The negative check runs before the master transaction starts, so a rejected call
            // leaves the stack untouched.
            if (amount < 0)
            {
                throw new NegativeStockAmountDetectedException();
            }

            TransactionController.StartMasterTransaction(
                transactionStack, servicePoint, servicePoint.SuperAccount, sAccountTo, null, operationTime, false, goods: goods);

            // Bonus is tested here only to choose the branch; for example amount 0 with
            // bonusAmount 50 takes the else branch and registers a zero money move.
            if (amount == 0 && bonusAmount == 0)
            {
                var moneySearch = servicePointMoney.AssertSpRights<Money>(null, servicePoint, sAccountTo, moneyCheckRight);
                // An uncommitted client stock gets an InsertOrUpdate with amount 0, so it is still
                // written although no money moves.
                if (moneySearch.FoundClientStock.IsNotCommitted)
                {
                    TransactionController.AddToStack(
                        transactionStack, servicePoint, TransactionType.InsertOrUpdate, moneySearch.FoundClientStock,
                        null,
                        amount, operationTime, false, true);
                }
            }
            else
            {
                // Положение на депозит
                TransactionController.AddToStack(
                    transactionStack, servicePoint, TransactionType.OneSided, null, servicePointMoney, amount,
                    operationTime, false,
                    true);

                // Rights on the client side are checked with the caller's moneyCheckRight, and a
                // shortfall throws.
                ServicePointMoneyActivity.RegisterMoneyMove(
                    transactionStack, servicePointMoney, null, servicePoint, sAccountTo, amount, 0,
                    moneyCheckRight, MoneyNotEnoughPolitics.Exception, false, operationTime, false);
            }

            // Bonus is added only when canAddBonus is set, whatever bonusAmount is, and its rights
            // are checked as PlaceOnly.
            if (canAddBonus)
            {
                AddBonusActivity.Add(
                    transactionStack, servicePointBonus, null, servicePoint, sAccountTo, bonusAmount,
                    CheckRightParam.PlaceOnly, operationTime, false);
            }
        }
    }
}
