namespace Belvinix.Core.Data.Model.Procat
{
    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Запас, учитывающийся поштучно в группе, запасы
    /// </summary>
    [Extendable]
    [TableName("Inventory")]
    [Linked(false)]
    public abstract class InventoryGroup : InventoryBase
    {
        /// <summary>
        /// Значение, показывающее, что счётом запаса является группа
        /// </summary>
        [MapIgnore]
        public override bool IsGroupAccounting
        {
            get { return true; }
        }

        /// <summary>
        /// Создаёт групповой инвентарь, который можно добавить к заказу этого (первого) инвентаря
        /// </summary>
        /// <param name="firstGroup">Первый (эталонный) инвентарь для группы</param>
        /// <returns>Совместимый с указанным инвентарём, но свежесозданный</returns>
        public static InventoryGroup CreateCompatitableGroup(InventoryGroup firstGroup)
        {
            // Created through the type accessor rather than by constructor, because the class is
            // abstract and its concrete type is built at run time.
            var result = CreateInstance<InventoryGroup>();

            Map.ObjectToObject(firstGroup, result);
            // Id is reset after the copy so the clone is saved as a new row, not as an update of
            // the reference group.
            result.Id = 0;
            result.StockCategory = firstGroup.StockCategory;
            // The new group starts with zero items; only the descriptive fields stay in common
            // with the reference group.
            result.Amount = 0;
            // Marks the fresh copy as unchanged so the field assignments above are not treated as
            // user edits.
            result.AcceptChanges();

            return result;
        }
    }
}
