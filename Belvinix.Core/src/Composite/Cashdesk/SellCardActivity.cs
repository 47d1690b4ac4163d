/*
 * Sells a card to a client for money, unless the client already has a card of a media type limited
 * to one per client. After the check, a master transaction from the organisation to the client
 * records the card move. That move yields the price, which is then transferred from the client's
 * money stock to the organisation's.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using System.Linq;

    using Common;
    using Common.Misc;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.Base;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Seller;

    using Goods;

    using MeansOfPay.ServicePointActivities;

    using Transaction;

    using Properties;

    public class SellCardActivity
    {
        public static void Sell(
                TransactionStack transactionStack, ServicePoint sp, SuperAccount orgSuperAccount,
                SuperAccount client, Card card, Money clientMoney, Money orgMoney, decimal defaultPrice,
                DateTime operationTime, Data.Model.Seller.ICheckDetailId goods = null)
        {
            // Checking before the transaction opens means nothing is queued when the sale is
            // refused.
            if (ExistsMediaType(card, client, transactionStack))
            {
                throw new TerminateException(
                    Resources.SellCardActivity_Sell_More, Resources.SellCardActivity_Sell_More);
            }

            TransactionController.StartMasterTransaction(
                transactionStack, sp, orgSuperAccount, client, null, operationTime, false,
                goods:goods);

            decimal cardPrice;
            // defaultPrice goes in, and cardPrice comes out as the amount actually charged below.
            CardActivity.Move(
                transactionStack, sp, card, CardOperation.Sell, client, defaultPrice, operationTime, false,
                out cardPrice);

            MoneyTransferActivity.Transfer(
                sp, typeof(Money), clientMoney, orgMoney, orgSuperAccount, transactionStack, cardPrice, operationTime,
                false,
                null, null);
        }

        /// <summary>
        /// ts is optional; when it is null, only the client's stored stocks are examined.
        /// </summary>
        public static bool ExistsMediaType(Card card, SuperAccount client, TransactionStack ts = null)
        {
            // Media types without the one-per-client limit never count as a duplicate.
            if (!card.MediaType.DenyMoreThenOneForClient)
            {
                return false;
            }

            if (ts != null)
            {
                if (ts.Where(info => info.TransactionType != TransactionType.OpenMasterTransaction)
                    .Select(info => info.From).OfType<Card>()
                       .Where(cardr => cardr.MediaType != null && cardr.MediaType.Id == card.MediaType.Id)
                       .Any(cardr => cardr.Owner.Id == client.Id))
                {
                    return false;
                }
            }

            var cards = client.AccountStocks.FindAll<Card>();
            // Only the client's stored stocks are checked; cards with null MediaType are skipped.
            return cards.Exists(a => a.MediaType != null && a.MediaType.Id == card.MediaType.Id);
        }
    }
}
