using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// Данные для списания или зачисления бонусов
    /// </summary>
    public class AmountData
    {
        /// <param name="accountStock">счет для снятия/зачисления</param>
        /// <param name="amount">сумма из счета для снятия/зачисления</param>
        public AmountData(AccountStock accountStock, decimal amount)
        {
            // No check is made here, so the account may be null and the amount may be any value.
            AccountStock = accountStock;
            Amount = amount;
        }

        /// <summary>
        /// Сумма из счета для снятия/зачисления
        /// </summary>
        public decimal Amount { get; private set; }

        /// <summary>
        /// Счет для снятия/зачисления
        /// </summary>
        public AccountStock AccountStock { get; private set; }
    }
}
