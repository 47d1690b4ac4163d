/*
 * Sells a count ticket paid from a client's deposit, registering the sale in one transaction
 * stack. As with the abonement sale, amounts are computed and validated for a single unit before a
 * master transaction is opened. The discount, optional bonus accrual, optional bonus payment,
 * money payment and ticket issue then follow in that order, and the ticket move result is
 * returned.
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
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Discounts;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.Ticket;
    using Belvinix.Core.Goods;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;
    using Belvinix.Core.Tarifficators;

    public class SellTicketForDeposit
    {
        public static AssertSpRightsAndCreateResult<CountTicketTypeStock, CountTicket> Sell(
            ref TransactionStack ts, 
            DateTime operationTime, 
            Data.Model.ServicePoints.Base.ServicePoint servicePoint,
            SuperAccount client, 
            CountTicketTypeStock servicePointTicketTypeStock,
            decimal ticketCost, 
            DateTime? sellTime, 
            List<Data.Model.Base.TimingSchedule> timingSchedules,
            Money clientMoney, 
            decimal moneyAmountToPay,
            DiscountSource discountSource, 
            Discount servicePointDiscount, 
            Discount clientDiscount,
            decimal discountAmount, 
            Bonus servicePointBonus, 
            SuperAccount payer,
            decimal bonusAmountToPay, 
            decimal bonusAmountToAdd, 
            bool canPayBonus, 
            bool canAddBonus, 
            bool isOffline, 
            ICheckDetailId goods = null)
        {
            decimal realClientMoneyAmountToPay;
            decimal realClientBonusAmountToPay;
            // Runs before the master transaction opens, so anything it rejects is rejected before
            // the stack is touched; the quantity is one.
            SimpleTarifficatorActivity.CalculateAndValidate(
                ticketCost, 
                1,
                moneyAmountToPay, 
                discountAmount, 
                bonusAmountToPay, 
                out realClientMoneyAmountToPay,
                out realClientBonusAmountToPay);
            PriceValidatorActivity.Validate(moneyAmountToPay);
            // Here the second party is the client argument itself, and no place is given; every
            // move below joins this master transaction.
            TransactionController.StartMasterTransaction(
                ts, 
                servicePoint, 
                servicePoint.SuperAccount, 
                client,
                null, 
                operationTime, 
                isOffline,
                goods: goods);
            // The discount is registered as explicitly assigned, checking the destination stock.
            DiscountActivity.RegisterDiscountMoving(
                discountSource,
                DiscountAssignType.Explicit, 
                CheckRightParam.CheckDest, 
                servicePointDiscount,
                clientDiscount,
                servicePoint, 
                client, 
                discountAmount,
                null, 
                null, 
                ts, 
                operationTime, 
                isOffline);
            if (canAddBonus)
            {
                // Accrued bonus goes from the service point's bonus stock to the payer's bonus
                // stock.
                AddBonusActivity.Add(
                    ts, 
                    servicePointBonus,
                    payer.FindBonus(), 
                    servicePoint, 
                    payer,
                    bonusAmountToAdd,
                    CheckRightParam.CheckSource,
                    operationTime,
                    isOffline);
            }

            if (canPayBonus)
            {
                // The bonus stock passed is the payer's, found with payer.FindBonus(), while the
                // account passed is the client.
                PayBonusActivity.RegisterBonusMove(
                    ts,
                    servicePointBonus,
                    payer.FindBonus(),
                    servicePoint, 
                    client, 
                    bonusAmountToPay, 
                    true,
                    CheckRightParam.CheckDest,
                    operationTime,
                    isOffline);
            }

            // Overdraft is fixed at zero and the shortage policy at Enable. The charge is the
            // amount less the discount, for example 400 - 40 = 360.
            ServicePointMoneyActivity.RegisterMoneyMove(
                ts,
                null,
                clientMoney, 
                servicePoint, 
                client,
                moneyAmountToPay - discountAmount, 
                0,
                CheckRightParam.CheckSource, 
                MoneyNotEnoughPolitics.Enable, 
                true, 
                operationTime,
                isOffline);
            // The ticket is issued last with its sell time and schedules; no amount or init
            // callback is passed.
            var ticketMove = TicketTypeMoveActivity.RegisterTicketMove(
                ts,
                servicePointTicketTypeStock, 
                null, 
                servicePoint,
                client, 
                operationTime, 
                sellTime, 
                timingSchedules, 
                isOffline);
            return ticketMove;
        }
    }
}
