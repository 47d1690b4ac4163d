namespace Belvinix.Core.SkiKassir
{
    /// <summary>
    /// Коды оплаты в чеке (Check.AddPay).
    /// </summary>
    public static class PayType
    {
        /// <summary>
        /// Наличные
        /// </summary>
        public const uint Cashe = 0;
    }
}
