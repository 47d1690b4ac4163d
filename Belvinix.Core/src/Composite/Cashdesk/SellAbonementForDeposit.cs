/*
 * Sells an abonement paid from a client's deposit, registering every part of the sale in one
 * transaction stack. Amounts are first computed and validated for a quantity of one. A master
 * transaction is then opened, and the following are added to it in order: the discount, the
 * optional bonus accrual, the optional bonus payment, the money payment and the abonement issue.
 * The abonement move result is returned to the caller.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using System.Collections.Generic;

    using Belvinix.Common;
    using Belvinix.Common.Misc.Extensions;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Discounts;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Goods;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;
    using Belvinix.Core.Tarifficators;

    public class SellAbonementForDeposit
    {
        public static AssertSpRightsAndCreateResult<AbonementTypeStock, Abonement> Sell(
            ref TransactionStack ts,
            DateTime operationTime,
            Data.Model.ServicePoints.Base.ServicePoint sp, 
            SuperAccount client, 
            AbonementTypeStock servicePointAbonementType,
            decimal abonementCost,
            DateTime? sellTime, 
            decimal abonementAmount, 
            List<Data.Model.Base.TimingSchedule> timingSchedules, 
            Money clientMoney, 
            decimal
                moneyAmountToPay,
            decimal overdraft, 
            MoneyNotEnoughPolitics moneyNotEnoughPolitics, 
            DiscountSource discountSource, 
            Discount spDiscount, 
            Discount clientDiscount, 
            decimal discountAmount,
            Bonus servicePointBonus, 
            SuperAccount payer, 
            decimal bonusAmountToPay,
            decimal bonusAmountToAdd, 
            bool canPayBonus, 
            bool canAddBonus, 
            bool isOffline, 
            ICheckDetailId goods = null,
            Action<Abonement> initAbonement = null)
        {
            decimal realClientMoneyAmountToPay;
            decimal realClientBonusAmountToPay;
            // Runs before the master transaction is opened, so anything it rejects is rejected
            // before the stack is touched; the quantity is fixed at one.
            SimpleTarifficatorActivity.CalculateAndValidate(
                abonementCost, 
                1, 
                moneyAmountToPay,
                discountAmount,
                bonusAmountToPay,
                out realClientMoneyAmountToPay,
                out realClientBonusAmountToPay);
            PriceValidatorActivity.Validate(moneyAmountToPay);
            // Every move registered below joins this master transaction. Its second party is
            // clientMoney.Owner rather than the client argument, and no place is given.
            TransactionController.StartMasterTransaction(
                ts, 
                sp,
                sp.SuperAccount, 
                clientMoney.Owner,
                null, 
                operationTime,
                isOffline,
                goods:goods);
            // The discount is registered as explicitly assigned, checking the destination stock.
            DiscountActivity.RegisterDiscountMoving(
                discountSource, 
                DiscountAssignType.Explicit,
                CheckRightParam.CheckDest, 
                spDiscount, 
                clientDiscount, 
                sp, 
                client, 
                discountAmount, 
                null, 
                null, 
                ts,
                operationTime, 
                isOffline);
            // Accrued bonus moves from the service point's bonus stock to the payer's bonus stock,
            // and the payer need not be the client.
            if (canAddBonus)
            {
                AddBonusActivity.Add(
                    ts, 
                    servicePointBonus, 
                    payer.FindBonus(), 
                    sp, 
                    payer, 
                    bonusAmountToAdd,
                    CheckRightParam.CheckSource, 
                    operationTime, 
                    isOffline);
            }

            if (canPayBonus)
            {
                // Bonus payment draws on the client's own bonus stock, found with
                // client.FindBonus().
                PayBonusActivity.RegisterBonusMove(
                    ts,
                    servicePointBonus,
                    client.FindBonus(),
                    sp,
                    client,
                    bonusAmountToPay,
                    true,
                    CheckRightParam.CheckDest,
                    operationTime,
                    isOffline);
            }

            // Money charged is the requested amount less the discount, for example 1000 - 150 =
            // 850, with the caller's overdraft and shortage policy applied.
            ServicePointMoneyActivity.RegisterMoneyMove(
                ts,
                null,
                clientMoney, 
                sp, 
                client,
                moneyAmountToPay - discountAmount, 
                overdraft,
                CheckRightParam.CheckSource,
                moneyNotEnoughPolitics,
                true, 
                operationTime,
                isOffline);
            // The abonement is issued last, with its amount, timing schedules and optional init
            // callback.
            var abonementMove = AbonementTypeMoveActivity.RegisterAbonementMove(
                ts, 
                servicePointAbonementType,
                null,
                sp, 
                client,
                operationTime,
                sellTime, 
                abonementAmount, 
                timingSchedules,
                isOffline,
                initAbonement);
            return abonementMove;
        }
    }
}
