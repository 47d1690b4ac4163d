namespace Belvinix.Core.Data.Model.Procat
{
    using System;
    using BLToolkit.Mapping;
    using Belvinix.Core.Data.Model.DetailedStocks;

    /// <summary>
    /// Отдельные записи коллекций предоставлений/возвратов инвентаря
    /// </summary>
    [MapField("OrderId", "Owner.Id")]
    [MapField("InventoryId", "TargetStock.Id")]
    [MapField("OrderDetailId", "Id")]
    public abstract class OrderDetail : DetailStock<LeaseOrder, OrderDetail>
    {
        /// <summary>
        /// Создать
        /// </summary>
        protected OrderDetail()
        {
            // Every detail starts with its own fresh owner order; adding it to a DetailsCollection
            // is expected to replace that owner.
            Owner = LeaseOrder.CreateInstance();
        }

        /// <summary>
        /// Id инвентар, к которому относится запись о выдаче/возврате
        /// </summary>
        public abstract int InventoryId { get; set; }

        /// <summary>
        /// Дата/время выдачи инвентаря
        /// </summary>
        public abstract DateTime GiveOutTime { get; set; }

        /// <summary>
        /// Дата/время возврата инвентаря (null если ещё не возвращался)
        /// </summary>
        public abstract DateTime? ReturnTime { get; set; }

        /// <summary>
        /// Цена записи, равная стоимости предоставления запаса и пропорциональная времени выдачи
        /// </summary>
        [Nullable]
        public abstract decimal Cost { get; set; }
    }
}
