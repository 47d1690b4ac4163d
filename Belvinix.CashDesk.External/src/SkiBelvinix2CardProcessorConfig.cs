using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belvinix.CashDesk.External
{
    /// <summary>
    /// Serialized as XML by ConfigManager; Deposit and Bonus left at 0 mean that balance kind is
    /// not used.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof (CashDeskMap))]
    public class SkiBelvinix2CardProcessorConfig
    {
        /// <summary>
        ///     Конструктор по умолчанию
        /// </summary>
        public SkiBelvinix2CardProcessorConfig()
        {
            // Placeholder values written into a new config file; the map entry with CashDeskId 0
            // must be replaced before use.
            ConnectionString = "Server=MyServerName;Database=MyDatabaseName;Integrated Security=SSPI";
            CashDeskMap = new List<CashDeskMap>();
            CashDeskMap.Add(new CashDeskMap { CashDeskId = 0, UnitNumber = "enter number here"});
        }
        
        /// <summary>
        ///     Строка подключения к базе
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        ///     Соответствия оператора и номера кассира
        /// </summary>
        public List<CashDeskMap> CashDeskMap { get; set; }

        /// <summary> Идентификатор кассира </summary>
        public int CashDeskId { get; set; }

        /// <summary>Ключ типа транзы для депозита</summary>
        public int Deposit { get; set; }

        /// <summary>Ключ типа транзы для бонуса</summary>
        public int Bonus { get; set; }

        /// <summary>Контролировать транзакции через добавление ID операции</summary>
        public bool TransactionControl { get; set; }

        /// <summary>Папка с фотографиями</summary>
        public string PhotoPath { get; set; }
    }
}
