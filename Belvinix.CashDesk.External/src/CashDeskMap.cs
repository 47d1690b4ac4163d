using System;

namespace Belvinix.CashDesk.External
{
    /// <summary>
    ///     Соответствие кассового номера и идентификатора
    /// </summary>
    [Serializable]
    public class CashDeskMap
    {
        /// <summary>
        ///     Номер кассира
        /// </summary>
        public string UnitNumber { get; set; }

        /// <summary>
        ///     Идентификатор кассира
        /// </summary>
        public int CashDeskId { get; set; }
    }
}
