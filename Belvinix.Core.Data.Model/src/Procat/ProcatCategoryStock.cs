namespace Belvinix.Core.Data.Model.Procat
{
    using System;
    using System.Linq;

    using BLToolkit.Mapping;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Properties;
    using Belvinix.Core.Data.Model.Tariffs;

    /// <summary>
    /// Счёт запасов клиента, когда склад представлен категориями
    /// </summary>
    public abstract class ProcatCategoryStock : AccountStock, IAccountTag, ITag
    {
        /// <summary>
        /// Создаёт
        /// </summary>
        protected ProcatCategoryStock()
        {
            // A blank category is created so ProcatCategory and Name never see a null category on
            // a new stock.
            this.ProcatCategory = BLToolkit.Reflection.TypeAccessor<ProcatCategory>.CreateInstance();
            AcceptChanges();
        }

        /// <summary>
        /// Конкретная категория запаса
        /// </summary>
        [MapIgnore]
        public ProcatCategory ProcatCategory
        {
            // Throws an invalid cast if StockCategory holds a category of another type.
            get { return (ProcatCategory)this.StockCategory; }
            set { this.StockCategory = value; }
        }

        /// <summary>
        /// Имя категории запаса
        /// </summary>
        [MapIgnore]
        public override string Name
        {
            // Falls back to the resource placeholder when no category is set.
            get { return (ProcatCategory != null) ? ProcatCategory.Name : Resources.NoName; }

            // Nothing for set, because name value is readonly
            set
            {
                // DoNothing
            }
        }

        /// <summary>
        /// Тег привязанного к счёту запаса тарифа, описанного в этой категории
        /// </summary>
        public Tag Tag
        {
            // Exposes the category's secondary tag, not its main Tag; the setter discards values,
            // so the tag can be changed only through the category.
            get { return ProcatCategory.Tag2; }
            set { }
        }

        /// <summary>
        /// Возвращает значение, определяющее, блокирует ли удаление клиента какой-либо счёт инвентаря этой категории
        /// </summary>
        /// <param name="isTotalDelete">Значение, определяющее, жёсткий ли был запрос на удаление клиента (false, если мягкий)</param>
        /// <param name="when">Дата и время удаления</param>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // Blocks deletion if any inventory of the owner in the same category blocks it; with
            // no such inventory the client is not blocked.
            if (this.Owner.AccountStocks.OfType<InventoryBase>().Any(
                    a => a.StockCategory.Id == this.StockCategory.Id && a.BlocksClientDelete(isTotalDelete, when)))
            {
                return true;
            }

            return false;
        }
    }
}
