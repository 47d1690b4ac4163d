/*
 * Flattens a rental inventory record into a serializable description whose DisplayName captions
 * label its columns in grids and property views. FromInventory copies the common fields from any
 * InventoryBase, including owner and category data. It adds the last-use date and inventory number
 * only when the source is an individual Inventory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belvinix.Core.Data.Model.Procat;


namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class InventoryDesc
    {
        [DataMember]
        public decimal Amount { get; set; }
        /// <summary>
        /// FromInventory sets this equal to Amount, so a fresh description reports no change.
        /// </summary>
        [DataMember]
        public decimal AmountAfter { get; set; }
        [DataMember, DisplayName("Цена")]
        public decimal Price { get; set; }
        [DataMember]
        public bool IsPrepayReq { get; set; }
        [DataMember, DisplayName("Групповой")]
        public bool IsGroup { get; set; }
        [DataMember, DisplayName("Штрих-код")]
        public string Code { get; set; }
        [DataMember, DisplayName("Категория")]
        public string Category { get; set; }
        [DataMember, DisplayName("Название")]
        public string Name { get; set; }
        [DataMember, DisplayName("Размер")]
        public string Size { get; set; }
        [DataMember, DisplayName("Модель")]
        public string Model { get; set; }
        [DataMember, DisplayName("Производитель")]
        public string Manufacter { get; set; }
        [DataMember, DisplayName("Дата")]
        public DateTime LastUse { get; set; }
        [DataMember, DisplayName("Инв. №")]
        public long InventoryNumber { get; set; }
        [DataMember]
        public int StockId { get; set; }
        [DataMember]
        public int OwnerId { get; set; }
        [DataMember, DisplayName("Имя владельца")]
        public string OwnerName { get; set; }
        /// <summary>
        /// FromInventory fills neither Prices nor TariffDesc; they stay null unless a caller sets
        /// them.
        /// </summary>
        [DataMember]
        public List<PriceExample> Prices { get; set; }
        [DataMember, DisplayName("Тариф")]
        public string TariffDesc { get; set; }


        /// <summary>
        /// Throws ArgumentNullException on a null source; ProcatCategory and Owner are read from it
        /// without checks.
        /// </summary>
        public static InventoryDesc FromInventory(InventoryBase source)
        {
            if (source == null)
                throw new ArgumentNullException();
            var result = new InventoryDesc
            {
                Amount = source.Amount,
                AmountAfter = source.Amount,
                Price = source.Price,
                IsPrepayReq = source.ProcatCategory.IsPrepayRequired,
                Code = source.Code,
                Category = source.ProcatCategory.Name,
                Name = source.Name,
                Size = source.Size,
                StockId = source.Id,
                OwnerId = source.Owner.Id,
                OwnerName = source.Owner.Name,
                IsGroup = source.IsGroupAccounting,
                Model = source.Model,
                Manufacter = source.Manufacter
            };
            // Only individual Inventory items carry a last-use date and an inventory number. For
            // other InventoryBase kinds, LastUse stays default(DateTime) and InventoryNumber stays
            // 0.
            var inventory = source as Inventory;
            if (inventory != null)
            {
                result.LastUse = inventory.LastUse;
                result.InventoryNumber = inventory.InventorizationNumber;
            }
            return result;
        }
    }
}
