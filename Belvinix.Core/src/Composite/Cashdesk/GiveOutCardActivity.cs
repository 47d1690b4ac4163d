/*
 * Hands a card to a client against a pledge, inside one master transaction from the organisation
 * to the client. A client may not already hold a card of a media type that allows only one per
 * client. The card move yields the card price, which then feeds the pledge calculation against the
 * organisation's money stock.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Common.Misc.Extensions.System;
    using Common.Misc;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.Base;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Seller;

    using MeansOfPay;

    using Properties;

    using Goods;

    using Transaction;

    public class GiveOutCardActivity
    {
        public static void GiveOut(
            TransactionStack transactionStack, ServicePoint sp, SuperAccount orgSuperAccount, 
            SuperAccount client, Card card, Money orgMoney, decimal pledgeAmount, DateTime operationTime,
            ICheckDetailId goods = null)
        {
            // The duplicate check runs before the transaction opens, so nothing is queued when the
            // card is refused.
            if (SellCardActivity.ExistsMediaType(card, client, transactionStack))
            {
                throw new TerminateException(
                    Resources.SellCardActivity_Sell_More, Resources.SellCardActivity_Sell_More);
            }

            // A default time is replaced with the current time before any entry is recorded.
            if (operationTime == default(DateTime))
            {
                operationTime = DateTimeExtensions.Now;
            }

            TransactionController.StartMasterTransaction(
                transactionStack, sp, orgSuperAccount, client, null, operationTime, false, goods: goods);

            decimal cardPrice;
            // The move must come first because it produces cardPrice, and pledgeAmount is only its
            // input.
            CardActivity.Move(
                transactionStack, sp, card, CardOperation.GiveOut, client, pledgeAmount, operationTime,
                false, out cardPrice);

            MoneyPledge moneyPledge;
            MoneyPledgeDetail moneyPledgeDetail;
            // The pledge and pledge detail results are not used afterwards.
            MoneyPledgeGiveOut.GetPledge(
                sp, orgMoney, card, operationTime, cardPrice, client, transactionStack, null, null, out moneyPledge, out moneyPledgeDetail);
        }
    }
}
