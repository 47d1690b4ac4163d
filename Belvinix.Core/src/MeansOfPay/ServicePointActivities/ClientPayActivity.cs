/*
 * Registers one full client payment at a service point on a shared transaction stack. The steps
 * run in a fixed order: abonement deductions are checked and moved, then the discount is moved,
 * bonuses are added, bonuses are paid, and money is moved last. Bonus stocks of the configured
 * bonus type are looked up once and reused for both adding and paying, and these are the stocks
 * returned. The discount goes to discountSource, which falls back to the client.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Common;
    using Belvinix.Common.Misc.JetBrains.Annotations;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Goods;
    using System;
    using System.Collections.Generic;
    public class ClientPayActivity
    {
        public static ClientPayResult ClientPay(TransactionStack ts, DateTime opTime, DateTime opTime2, ServicePoint sp, SuperAccount client, PriceContext moneyContext, PriceStack moneyStack, [CanBeNull] SuperAccount discountSource, Belvinix.Core.Data.Model.Discounts.Discount spDiscount, Belvinix.Core.Data.Model.Discounts.Discount clientDiscount, Belvinix.Core.Data.Model.Seller.DiscountSource discountSourceDir, decimal discountAmount, bool addBonuses, decimal bonusAmountToAdd, decimal bonusAmountToPay, MoneyNotEnoughPolitics moneyPolicy, decimal moneyAmount, bool isOffline, Dictionary<Abonement, decimal> abonementSubstracts, bool increaseAbonementLimits, decimal overdraft = 0)
        {
            // The requested abonement deductions are checked and turned into movement descriptions
            // before anything else is queued by this method.
            List<AbonementMoveDesc> list = AbonementController.CheckAbonements(client, sp, abonementSubstracts);
            if (discountSource == null)
            {
                // A null discount source means the client itself is used as the discount's
                // account.
                discountSource = client;
            }
            foreach (AbonementMoveDesc desc in list)
            {
                // Each description is registered at opTime and opTime2. When
                // increaseAbonementLimits is set, DoIncrementPasses is also called on the client
                // abonement.
                AbonementActivity.RegisterAbonementMoving(opTime, ts, desc.ClientAbonement, desc.OrgAbonement, sp, desc.Amount, true, false, opTime, opTime2, isOffline, true, null, null);
                if (increaseAbonementLimits)
                {
                    IncrementPasses.DoIncrementPasses(desc.ClientAbonement, opTime);
                }
            }
            // The discount uses explicit assignment and CreateIfNotExists, while the bonus and
            // money steps below use UseExisting.
            DiscountActivity.RegisterDiscountMoving(discountSourceDir, DiscountAssignType.Explicit, Belvinix.Core.Data.Model.Seller.CheckRightParam.CreateIfNotExists, spDiscount, clientDiscount, sp, discountSource, discountAmount, null, null, ts, opTime, isOffline);
            BonusType bonusType = SkiObjectsHelper.Bonus;
            Bonus spBonus = null;
            Bonus clientBonus = null;
            // With no bonus type configured, both bonus stocks stay null. AddBonusActivity then
            // returns early and PayBonusActivity skips its move, so no bonus amounts are moved.
            if (bonusType != null)
            {
                spBonus = sp.FindAccountStockWithPrimaryProperty<Bonus>(bonusType, null);
                clientBonus = client.FindAccountStockWithPrimaryProperty<Bonus>(bonusType, null);
            }
            // Adding bonuses needs both the addBonuses flag and a nonzero amount; paying with
            // bonuses below needs only a nonzero amount.
            if (addBonuses && (bonusAmountToAdd != decimal.Zero))
            {
                AddBonusActivity.Add(ts, spBonus, clientBonus, sp, client, bonusAmountToAdd, Belvinix.Core.Data.Model.Seller.CheckRightParam.UseExisting, opTime, isOffline, null, null);
            }
            if (bonusAmountToPay != decimal.Zero)
            {
                PayBonusActivity.RegisterBonusMove(ts, spBonus, clientBonus, sp, client, bonusAmountToPay, true, Belvinix.Core.Data.Model.Seller.CheckRightParam.UseExisting, opTime, isOffline, null, null);
            }
            Money money = sp.Money;
            // Money is always registered against the service point's money stock, even for a zero
            // amount. Overdraft, moneyPolicy, the price stack and the price context are passed on.
            ServicePointMoneyActivity.RegisterMoneyMove(ts, money, null, sp, client, moneyAmount, overdraft, Belvinix.Core.Data.Model.Seller.CheckRightParam.UseExisting, moneyPolicy, true, opTime, isOffline, moneyStack, moneyContext);
            // The result holds the bonus stocks looked up here, not those resolved inside the
            // rights checks.
            return new ClientPayResult { FoundClientStock = clientBonus, FoundSpStock = spBonus };
        }
    }
}
