namespace Belvinix.Core.Data.Model.Procat
{
    using System;
    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;
    using BLToolkit.TypeBuilder;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Учёт запасов по отдельности
    /// </summary>
    [Extendable]
    [TableName("Inventory")]
    [Linked]
    public abstract class Inventory : InventoryBase
    {
        #region константы
        /// <summary>
        /// Минимальное значение даты/времени в системе
        /// </summary>
        public static readonly DateTime MinDateTime;

        /// <summary>
        /// Имя свойства Last Use
        /// </summary>
        public static readonly string PropNameLastUse;
        #endregion константы

        #region свойства
        /// <summary>
        /// Дата и время последнего использования инвентаря
        /// </summary>
        [DefaultValue(typeof(DateTime))] // Отсчёт ВСЕГДА от 1/1/2000
        [Parameter(2000, 1, 1)]
        public abstract DateTime LastUse { get; set; }

        /// <summary>
        /// Инвентаризационный номер единственного запаса
        /// </summary>
        public abstract long InventorizationNumber { get; set; }
        #endregion свойства

        #region реализация виртуалов

        /// <summary>
        /// Значение, указывающее, что инвентарь единиц не является групповым
        /// </summary>
        [MapIgnore]
        public override bool IsGroupAccounting
        {
            // Single items are never group accounted; ConstructFromClientSA relies on this split
            // between subclasses.
            get { return false; }
        }
        #endregion реализация виртуалов

        #region переопределения: свойства
        /// <summary>
        /// Количество единиц инвентаря в поштучном счёте постоянно и равно единице
        /// </summary>
        [MapIgnore]
        public override decimal Amount
        {
            // The amount is fixed at one; values written by mapping or callers are discarded.
            get { return 1.0M; }

            set
            {
                // Nothing because Amount is always == 1.0
            }
        }
        #endregion переопределения

        #region создание, инициализация и уничтожение
        // Устанавливает минимальное значение даты и времени и имя свойства Last Use
        static Inventory()
        {
            // The minimum is taken from the SQL date type rather than DateTime.MinValue, because
            // earlier dates cannot be stored in an SQL datetime column.
            System.Data.SqlTypes.SqlDateTime sqlMinDate = System.Data.SqlTypes.SqlDateTime.MinValue;
            MinDateTime = sqlMinDate.Value;

            // Kept as a string constant so property-change handlers can compare names without
            // reflection.
            PropNameLastUse = "LastUse";
        }
        #endregion создание, инициализация и уничтожение
    }
}
