/*
 * Works out how a total can be split between money and bonuses for a client at a service point,
 * without queuing anything. A price context is built when none is given. BonusControllerImplicit
 * does the calculation, and its figures are copied into a CalculateMixPayResult, with the incoming
 * deltas advanced by the computed amounts.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Common;
    using Belvinix.Common.Misc.Extensions.System;
    using System;
    public class MixPayControllerActivity
    {
        public static CalculateMixPayResult CalculateMixPay(DateTime operationTime, ServicePoint sp, SuperAccount client, Category good, decimal total, decimal moneyDelta = 0, decimal bonusDelta = 0, PriceContext pc = null)
        {
            // A default operationTime means the current time.
            DateTime time = (operationTime == default(DateTime)) ? DateTimeExtensions.Now : operationTime;
            if (pc == null)
            {
                // The client is required only when the price context has to be built here.
                if (client == null)
                {
                    throw new ArgumentNullException("client");
                }
                // The day type and all three time arguments come from the one resolved time, with
                // a quantity of one.
                pc = PriceManager.Instance.InitPriceContext(good, null, SkiObjectsHelper.DayTypeByDate(time), decimal.One, time, time, time, client, PriceManager.ShouldUseTimeStops(good));
            }
            BonusControllerImplicit ctrl = new BonusControllerImplicit(pc, client, sp, total, moneyDelta, bonusDelta, true, true);
            ctrl.Determine();
            // The deltas add up: for example, moneyDelta 10 plus a computed MoneyAmount of 40
            // returns 50.
            moneyDelta += ctrl.MoneyAmount;
            bonusDelta += ctrl.BonusAmount;
            // MoneyAmountToPay is the computed money amount only when a bonus-add tariff exists;
            // otherwise the full total is reported.
            return new CalculateMixPayResult
            {
                MoneyDelta = moneyDelta,
                BonusDelta = bonusDelta,
                CanPayMoney = ctrl.IsCanPayByMoney,
                CanPayBonus = ctrl.IsCanPayByBonuses,
                CanAddBonus = ctrl.IsCanAddBonuses,
                BonusAmountToAdd = ctrl.BonusAmountToAdd,
                MoneyAmountToPay = ctrl.IsTariffOnBonusAddExists ? ctrl.MoneyAmount : total,
                BonusAmountToPay = ctrl.BonusAmount,
                IsCompletePay = ctrl.IsCompletePay
            };
        }
    }
}
