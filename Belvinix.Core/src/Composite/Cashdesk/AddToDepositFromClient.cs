/*
 * Moves money, and optionally bonus, from an existing money stock to another account. One master
 * transaction on the stack groups both moves, with the owner of moneyFrom as source and destSa as
 * destination.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Seller;

    using MeansOfPay.ServicePointActivities;

    public class AddToDepositFromClient
    {
        public static void Add(
            TransactionStack ts, ServicePoint sp, Money moneyFrom, SuperAccount destSa, decimal moneyAmount, 
            DateTime operTime, Bonus sourceBonus, decimal bonusAmount, Data.Model.Seller.ICheckDetailId goods = null,
            CheckRightParam checkRightParam = 0)
        {
            TransactionController.StartMasterTransaction(ts, sp, moneyFrom.Owner, destSa, null, operTime, false, null, goods);
            MoneyTransferActivity.Transfer(sp, typeof(Money), moneyFrom, null, destSa, ts, moneyAmount, operTime, true, null, null, false, true, checkRightParam);

            // Bonus is moved only for a strictly positive amount; zero or negative values are
            // skipped.
            if (bonusAmount > 0)
            {
                BonusTransferActivity.Transfer(ts, sp, sourceBonus, null, destSa, 0, bonusAmount, operTime, false);
            }
        }
    }
}
