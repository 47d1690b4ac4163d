using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// Данные для списания или зачисления денег
    /// </summary>
    public class PayData : AmountData
    {
        /// <param name="clientStock">счет для снятия/зачисления</param>
        /// <param name="amount">сумма из счета</param>
        /// <param name="overdraftPolitics">политика при овердрафте</param>
        /// <param name="overdraft">овердрафт</param>
        public PayData(AccountStock clientStock, decimal amount, MoneyNotEnoughPolitics overdraftPolitics, decimal overdraft) : base(clientStock, amount)
        {
            // The overdraft amount and the policy are stored as given; whatever uses them decides
            // how they are applied.
            Overdraft = overdraft;
            OverdraftPolitics = overdraftPolitics;
        }

        /// <summary>
        /// Овердрафт - как ушли в минус
        /// </summary>
        public decimal Overdraft { get; private set; }

        /// <summary>
        /// Политика при овердрафте
        /// </summary>
        public MoneyNotEnoughPolitics OverdraftPolitics { get; private set; }
    }
}
