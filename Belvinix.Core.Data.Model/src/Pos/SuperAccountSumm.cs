namespace Belvinix.Core.Data.Model.Pos
{
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Данные о суммах на суперсчёте
    /// </summary>
    public class SuperAccountSumm
    {
        /// <summary>
        /// Суперсчёт
        /// </summary>
        public SuperAccount SA;

        /// <summary>
        /// Сумма на счёте
        /// </summary>
        public decimal AccountSumma;

        /// <summary>
        /// Сумма
        /// </summary>
        public decimal Summa;

        /// <summary>
        /// Карта
        /// </summary>
        public Card card;

        /// <summary>
        /// Будущая сумма на счёте
        /// </summary>
        public decimal AccountSummaFuture;
    }
}
