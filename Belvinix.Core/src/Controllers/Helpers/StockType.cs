using Belvinix.Common;

namespace Belvinix.Core.Controllers.Helpers
{
    /// <summary>
    /// Виды учета средств оплаты брони (сравниваются с StockType категории оплаты).
    /// </summary>
    public static class StockType
    {
        /// <summary>
        /// Возвратное средство оплаты: валюта
        /// </summary>
        public const StockName RefundPayMean = StockName.Currency;

        /// <summary>
        /// Средство оплаты, списываемое с клиента: тип абонемента
        /// </summary>
        public const StockName PayMean = StockName.AbonementType;
    }
}
