namespace Belvinix.Core.Composite.Cashdesk
{
    using System;

    using Controllers;
    using Data.Model.Accounting;
    using Data.Model.Base;
    using Data.Model.MoneyStocks;
    using Data.Model.ServicePoints.Base;

    using Internals;

    /// <summary>
    /// Takes a card back from a client at the cash desk.
    /// </summary>
    public class ReturnCardActivity
    {
        /// <summary>
        /// Возврат карты клиенту на кассе
        /// </summary>
        /// <param name="transactionStack"></param>
        /// <param name="sp"></param>
        /// <param name="clientSuperAccount"></param>
        /// <param name="orgSuperAccount"></param>
        /// <param name="card"></param>
        /// <param name="orgMoney"></param>
        /// <param name="clientMoney"></param>
        /// <param name="operationTime"></param>
        public static void Return(
            TransactionStack transactionStack, ServicePoint sp, SuperAccount clientSuperAccount, 
            SuperAccount orgSuperAccount, Card card, Money orgMoney, Money clientMoney,
            DateTime operationTime)
        {
            // Always runs online (isOffline=false).
            ReturnCardActivityInternal.Return(
                transactionStack, sp, clientSuperAccount, orgSuperAccount, card, orgMoney, clientMoney, operationTime, false);
        }
    }
}
