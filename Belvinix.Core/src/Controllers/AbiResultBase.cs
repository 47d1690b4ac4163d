using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Результат резервации
    /// </summary>
    public class AbiResultBase
    {
        /// <summary>
        /// Флаг успешности резервации
        /// </summary>
        public bool IsSuceeded;

        /// <summary>
        /// Нехватка товаров для резервации
        /// </summary>
        public bool IsNotEnoughGoodsForReservation;

        /// <summary>
        /// Сообщение для пользователя
        /// </summary>
        public string Message;

        /// <summary>
        /// Доп информация о первоначальном стеке
        /// </summary>
        public PriceStack PriceStack2;

        /// <summary>
        /// Доп информация о первоначальном стеке
        /// </summary>
        public PriceContext PriceContext2;

        /// <summary>
        /// Создает резервацию
        /// </summary>
        protected AbiResultBase()
        {
            // Message starts as an empty string rather than null, so callers can append or display
            // it without a null check.
            Message = string.Empty;
        }

        /// <summary>
        /// Способ оплаты для доп тарифов
        /// </summary>
        public PayMean PayMean;
    }
}
