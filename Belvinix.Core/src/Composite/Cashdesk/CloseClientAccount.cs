/*
 * Closes a client account at a cash desk. Every pledged card is returned first, then the given
 * remainder is paid back from the client's money stock, with all entries queued on the caller's
 * stack.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Common;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;

    using Internals;

    public class CloseClientAccount
    {
        public static void Close(
                                 TransactionStack transactionStack, SuperAccount client, 
                                 ServicePoint servicePoint, Money clientMoney, Money orgMoney, 
                                 decimal amountToReturn, DateTime operationTime, bool isOffline, 
                                 Data.Model.Seller.ICheckDetailId goods = null)
        {
            // Пробегаемся по всем картам, у ктрых есть залог.
            var pledgeCards = client.GetPledgeCards();

            // Пробегаемся по всем картам, получаем залоги
            foreach (var tuple in pledgeCards)
            {
                // Only Item1 of each tuple, the card, is used; when there are no pledge cards,
                // only the deposit return below runs.
                ReturnCardActivityInternal.Return(
                    transactionStack, servicePoint, client, servicePoint.SuperAccount, tuple.Item1, 
                    orgMoney, clientMoney, operationTime, isOffline);
            }

            // возвращаем остаток, если на лицевом есть деньги
            ReturnDepositToCashInternal.Return(
                transactionStack, 
                client, 
                servicePoint, 
                clientMoney, 
                amountToReturn, 
                MoneyNotEnoughPolitics.Exception, 
                operationTime, 
                isOffline);
        }
    }
}
