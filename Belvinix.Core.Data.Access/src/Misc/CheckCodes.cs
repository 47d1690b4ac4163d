namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Коды видов оплаты в чеке (индексы сумм оплат документа, Paynment)
    /// </summary>
    public static class PayerType
    {
        public const uint Cash = 0;
        public const uint Cashless = 1;
        public const uint Bonus = 2;
        public const uint Account = 3;
        public const uint CreditCard = 4;
        public const uint Currency = 5;
    }

    /// <summary>
    /// Вид операции чека (поле TypeOper)
    /// </summary>
    public enum CheckType
    {
        Sell = 0,
        Return = 1,
        InMoney = 2,
        OutMoney = 3
    }

    /// <summary>
    /// Состояние транзакции оплаты по чеку
    /// </summary>
    public enum TransactionStatus
    {
        None = 0,
        Done = 1
    }
}
