/*
 * Pre-checks that a client can pay a total for a category at a service point, before any stock is
 * moved. The mix-pay calculation splits the total into a money part and a bonus part. The money
 * part is checked against the client's money plus overdraft only when the shortage policy is
 * Disable. The bonus part is always passed to the bonus assertion, and the client's bonus stock is
 * handed back through the out parameter.
 */
namespace Belvinix.Core.CheckRights
{
    using System;

    using Belvinix.Common;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;
    using Belvinix.Core.Transaction.Terminators;

    public class CheckClientMoneyAndBonus
    {
        public static void Check(ServicePoint servicePoint, SuperAccount client, Category goodCategory, 
            DateTime operationTime, decimal overdraft, decimal total, 
            MoneyNotEnoughPolitics moneyNotEnoughPolitics, out AccountStock clientBonus)
        {
            var priceResult = MixPayControllerActivity.CalculateMixPay(operationTime,
                servicePoint, client, goodCategory, total, 0);
            if (moneyNotEnoughPolitics == MoneyNotEnoughPolitics.Disable)
            {
                var money = client.Money;
               MoneyEnoughTerminator.AssertStockEnough(money, overdraft, priceResult.MoneyAmountToPay, 
                    0, false, null);
            }

            var bonusType = SkiObjectsHelper.Bonus;
            if (bonusType != null)
            {
                clientBonus = client.FindAccountStockWithPrimaryProperty<Bonus>(bonusType);
            }
            else
            {
                // When SkiObjectsHelper.Bonus is null, no lookup is made and the assertion below
                // sees a balance of zero.
                clientBonus = null;
            }
            AccountStockEnoughTerminator.AssertStockEnough(priceResult.BonusAmountToPay,
               clientBonus != null ? clientBonus.Amount : 0,
               "Не хватает бонусов для проведения операции",
               "Мало бонусов");
        }
    }
}
