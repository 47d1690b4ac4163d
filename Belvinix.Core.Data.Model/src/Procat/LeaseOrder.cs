namespace Belvinix.Core.Data.Model.Procat
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.DetailedStocks;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Заказ на предоставление инвентаря
    /// </summary>
    [Uploadable]
    [DebuggerDisplay("{GetType().Name} #{Id}." + DbgDisplayPostfix)]
    [Identity(FieldName = "Id")]
    [MapField("LeaseOrderId", "Id")]
    public abstract class LeaseOrder : Stock, IHasDetails<LeaseOrder, OrderDetail>
    {
        /// <summary>
        /// Postfix отладочного текста отображения
        /// </summary>
        internal const string DbgDisplayPostfix =
            " Details: {Details.Count}, Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}";

        /// <summary>
        /// Id суперсчёта клиента, для которого предназначен заказ
        /// </summary>
        public abstract int SuperAccountId { get; set; }

        /// <summary>
        /// Возвращает первую в очереди незакрытую возвратом запись о выдаче инвентаря с заданным идентификатором
        /// </summary>
        /// <param name="iventoryId">Id инвентаря</param>
        /// <returns>Открытая запись либо null</returns>
        public OrderDetail GetFirstOpenedEntry(int iventoryId)
        {
            // Returns the earliest matching detail in collection order, so a maintainer reordering
            // Details changes which open entry is closed first.
            return Details.FirstOrDefault(cur => cur.InventoryId == iventoryId && ! cur.ReturnTime.HasValue);
        }

        /// <summary>
        /// Возвращает список записей о выдаче инвентаря с указанным Id
        /// </summary>
        /// <param name="inv">Инвентарь, об выдаче которого просят данные</param>
        /// <returns>Список деталей заказа/выдачах инвентаря</returns>
        public List<OrderDetail> GetByInventory(InventoryBase inv)
        {
            // Returns every entry for this inventory, open and returned alike; an empty list if it
            // was never issued in this order.
            return Details.Where(a => a.InventoryId == inv.Id).ToList();
        }

        /// <summary>
        /// Создаёт заказ
        /// </summary>
        protected LeaseOrder()
        {
            // The collection is bound to this order at construction so every added detail gets
            // this order as its owner.
            Details = new DetailsCollection<LeaseOrder, OrderDetail>(this);
        }

        /// <summary>
        /// Действительное значение загрузки заказа
        /// </summary>
        [MapIgnore]
        public override StockLoadState LoadState
        {
            // A lease order always reports a full load; assignments to the setter are ignored.
            get { return StockLoadState.Full; }

            set
            {
                // Nothing
            }
        }

        /// <summary>
        /// Детали заказа, указывающие на инвентарь в заказе
        /// </summary>
        public DetailsCollection<LeaseOrder, OrderDetail> Details { get; private set; }

        /// <summary>
        /// Закрыт ли заказ (возвращёнными деталями)
        /// </summary>
        [MapIgnore]
        public bool IsClosed
        {
            get
            {
                // An order with no details counts as open, not closed, so an empty order is never
                // reported as finished.
                if (Details.Count == 0)
                {
                    return false;
                }

                foreach (var detail in Details)
                {
                    // A single detail without a return time keeps the whole order open.
                    if (! detail.ReturnTime.HasValue)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Создаёт заказ на основании указанного суперсчёта
        /// </summary>
        /// <remarks>
        /// Новый экземпляр содержит в качестве деталей заказа
        /// все инвентарные позиции, числившиеся на указанном счёте
        /// </remarks>
        /// <param name="client">Суперсчёт-клиент, по которому будет создан заказ</param>
        /// <returns>Новый экземпляр заказа-дубликата</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Если <paramref name="client"/> оказался null
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Если суперсчёт не клиентский
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Если на суперсчёте есть выданный групповой инвентарь
        /// </exception>
        public static LeaseOrder ConstructFromClientSA(SuperAccount client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            // Only operatable superaccounts can be turned into orders; others are rejected before
            // any instance is created.
            if (! client.IsOperatable)
            {
                throw new ArgumentException("Суперсчёт должен быть клиентом");
            }

            var newOrder = CreateInstance();
            newOrder.SuperAccountId = client.Id;

            foreach (var account in client.FindAll<InventoryBase>())
            {
                // Group inventory with zero amount is skipped silently; any non-zero amount aborts
                // the whole construction.
                if (account is InventoryGroup)
                {
                    if (account.Amount != 0)
                    {
                        // Пока нет толкового бизнес-кейса, групповой инвентарь не трогаем
                        throw new InvalidOperationException("Нельзя создать заказ для клиента, так как ему выдан групповой инвентарь");
                    }
                    continue;
                }

                // Everything that is not a group is assumed to be single-item inventory; another
                // subtype of InventoryBase would make this cast throw.
                var nonGroupInv = (Inventory)account;
                var detail = OrderDetail.CreateInstance();
                detail.InventoryId = nonGroupInv.Id;
                // The issue time is taken from the item's last use, so an item never used yields
                // the default last-use date.
                detail.GiveOutTime = nonGroupInv.LastUse;

                newOrder.Details.Add(detail);
            }

            return newOrder;
        }

        /// <summary>
        /// Создаёт новый экземпляр заказов аренды с учётом механизма экземпляров/клонов этого класса
        /// </summary>
        /// <returns>Как отмечено в описании метода</returns>
        public static LeaseOrder CreateInstance()
        {
            var res = Stock.CreateInstance<LeaseOrder>();
            // Accepted right after creation so the fresh order starts without pending changes.
            res.AcceptChanges();
            return res;
        }
    }
}
