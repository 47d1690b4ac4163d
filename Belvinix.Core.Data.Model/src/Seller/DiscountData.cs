using Belvinix.Core.Data.Model.Discounts;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// Данные для создания нового скидочного счета
    /// </summary>
    public class DiscountData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="source">источник</param>
        /// <param name="amount">сумма</param>
        /// <param name="servicePointDiscount">скидка Службы Быта</param>
        /// <param name="clientDiscount">скидка клиента</param>
        public DiscountData(DiscountSource source, decimal amount, Discount servicePointDiscount, Discount clientDiscount)
        {
            // Both discounts are stored as given, and either may be null; no checks are made.
            Source = source;
            Amount = amount;
            ServicePointDiscount = servicePointDiscount;
            ClientDiscount = clientDiscount;
        }

        /// <summary>
        /// Источник
        /// </summary>
        public DiscountSource Source { get; private set; }

        /// <summary>
        /// Сумма
        /// </summary>
        public decimal Amount { get; private set; }

        /// <summary>
        /// Выбранная скидка Службы Быта
        /// </summary>
        public Discount ServicePointDiscount { get; private set; }

        /// <summary>
        /// Выбранная скидка клиента
        /// </summary>
        public Discount ClientDiscount { get; private set; }
    }
}
