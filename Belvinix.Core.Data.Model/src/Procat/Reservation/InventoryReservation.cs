namespace Belvinix.Core.Data.Model.Procat.Reservation
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;

    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.DetailedStocks;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Элемент резервирования
    /// </summary>
    [TableName("InventoryReservation")]
    [MapField("InventoryReservationId", "Id")]
    [MapField("ReservationOrderId", "Owner.Id")]
    [Identity(FieldName = "Id")]
    public abstract class InventoryReservation : DetailStock<ReservationOrder, InventoryReservation>, IInventoryDemand
    {
        /// <summary>
        /// Категория
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Ожидаемое отображаемое имя запаса/группы запасов в складе
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Размер
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Групповое ли резервирование
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Был ли утверждён
        /// </summary>
        [MapIgnore]
        public bool HasBeenApproved
        {
            get
            {
                // Approval is inferred from an assigned target stock: any positive id counts as
                // approved, zero or negative does not.
                return this.TargetStockId > 0;
            }

            private set
            {
                // The setter exists only so mapping and binding see the property; any write
                // throws, because approval follows from TargetStockId.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Id стока-назначения
        /// </summary>
        public int TargetStockId { get; set; }

        /// <summary>
        /// Счёт запаса-цели
        /// </summary>
        [MapIgnore]
        public InventoryBase TargetStock { get; set; }

        /// <summary>
        /// Был ли погашен
        /// </summary>
        public bool HasBeenRedeemed { get; set; }

        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <returns>Как описано в родительском методе</returns>
        public override string ToString()
        {
            var result = new StringBuilder(128);
            result.Append('#');
            result.Append(this.Id);
            result.Append(" Category = ");
            result.Append(this.Category);
            result.Append(" DisplayName = ");
            result.Append(this.DisplayName);
            result.Append(" Size = ");
            result.Append(this.Size);

            // The group marker is only appended when set, so ordinary items print without it.
            if (this.IsGroup)
            {
                result.Append(" (IsGroup)");
            }

            result.Append(" TargetStockId = ");
            result.Append(this.TargetStockId);

            return result.ToString();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        protected InventoryReservation()
        {
        }
    }
}
