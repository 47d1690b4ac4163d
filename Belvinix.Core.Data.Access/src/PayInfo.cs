namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Payment line with the payer and payment type.
    /// </summary>
    public class PayInfoEx : PayInfo
    {
        /// <summary>
        /// Признак системной оплаты
        /// </summary>
        public bool IsSystem;

        public int PayerClientId;

        public int CheckPayTypeId;
    }


    /// <summary>
    /// Информация о возврате сумм по чек
    /// </summary>
    public class PayInfoReturn : PayInfo
    {

        /// <summary>
        /// Информация о тип инфо.
        /// </summary>
        /// <remarks>
        /// Информация о типе инфо
        /// </remarks>
        public int CheckPayTypeId;

        /// <summary>
        /// Информация о цене за единицу товара.
        /// </summary>
        /// <remarks>
        /// Информация о цене за единицу товара
        /// </remarks>
        public decimal Price;


    }

    /// <summary>
    /// Информация об оплатах по чеку
    /// </summary>
    public class PayInfo
    {
        public string Name;

        public decimal Amount;

    }
}
