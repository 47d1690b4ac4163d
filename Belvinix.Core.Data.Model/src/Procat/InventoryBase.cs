/*
 * Defines the abstract inventory stock mapped to the "Inventory" table. Its category lives in the
 * inherited StockCategory and is exposed typed as ProcatCategory, and its account Tag is read
 * through that category. The static helpers treat two inventory stocks as the same accounting
 * group when their Code values are equal, and they throw if equal codes come with different
 * categories. Client deletion is blocked while the stock still holds a non-zero Amount.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data.Linq;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Procat
{
    /// <summary>
    /// Сток инвентаря. Неделимый товар цена которого учитывается на универсальном тарифе через довесок
    /// </summary>
    [TableName("Inventory")]
    public abstract class InventoryBase : CategoriedStockWithCode, IAccountTag
    {
        protected InventoryBase()
        {
            // The constructor creates a default category through BLToolkit's TypeAccessor, which
            // can build the abstract type. AcceptChanges then takes this initial state as the
            // baseline, so the default category is not counted as an edit.
            ProcatCategory = TypeAccessor<ProcatCategory>.CreateInstance();
            // The string matches the name of the ProcatCategory property below.
            _categoryMirror = "ProcatCategory";
            AcceptChanges();
        }

        /// <summary>
        /// Производитель
        /// </summary>
        public abstract string Manufacter { get; set; }

        /// <summary>
        /// Модель
        /// </summary>
        public abstract string Model { get; set; }

        /// <summary>
        /// Размер
        /// </summary>
        public abstract string Size { get; set; }

        /// <summary>
        /// Цена
        /// </summary>
        public abstract decimal Price { get; set; }

        [MapIgnore]
        public ProcatCategory ProcatCategory
        {
            get
            {
                // The cast throws InvalidCastException if StockCategory holds a category that is
                // not a ProcatCategory.
                return (ProcatCategory)StockCategory;
            }
            set
            {
                StockCategory = value;
            }
        }

        /// <summary>
        /// The getter reads through ProcatCategory, so it fails if the category is null. The setter
        /// discards any value.
        /// </summary>
        public Tag Tag { get { return ProcatCategory.Tag; } set { } }

        [MapIgnore]
        public abstract bool IsGroupAccounting { get; }

        public static InventoryBase GetCompatibleInventory(InventoryBase what2Find, System.Collections.IEnumerable sourceCollection)
        {
            // Items that are not InventoryBase are skipped. The first compatible item in
            // enumeration order is returned, and an empty collection or no match gives null.
            foreach (var i in sourceCollection)
            {
                var t = i as InventoryBase;
                if (t != null && AreCompatibleStocks(what2Find, t)) return t;
            }

            return null;
        }

        public static bool AreCompatibleStocks(InventoryBase firstGroup, InventoryBase anotherGroup)
        {
            // Compatibility depends on Code alone. Equal codes with equal categories return true,
            // equal codes with different categories throw, and different codes return false
            // whatever the categories are.
            if (firstGroup.Code == anotherGroup.Code)//2 группы эквивалентны для учета
            {
                if (!firstGroup.StockCategory.Equals(anotherGroup.StockCategory))
                    throw new InvalidOperationException("Коды совпадают, а категории - разные");

                return true;
            }

            return false;
        }

        /// <summary>Привязан ли инвентарь к карте (атрибут Linked его класса)</summary>
        public bool IsLinked()
        {
            return LinkedAttribute.IsLinked(this);
        }

        /// <summary>
        /// Only Amount is checked, and both parameters are ignored. An Amount of 0 returns false,
        /// while 3 or -1 returns true.
        /// </summary>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            if (Amount != 0) return true;
            return false;
        }
    }
}
