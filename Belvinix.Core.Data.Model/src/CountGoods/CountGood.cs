/*
 * Count goods are account stocks whose category is a CountGoodCategory kept in the base
 * StockCategory slot. A new good gets a fresh category and then accepts changes, so it starts with
 * no pending edits. Its display name comes from the category, falling back to an error text when
 * none is set.
 */
using System;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Accounting;
using BLToolkit.Mapping;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;

namespace Belvinix.Core.Data.Model.CountGoods
{
    #region ENCR

    [Serializable]
    public abstract class CountGood : AccountStock
    {
        protected CountGood()
        {
            Category = TypeAccessor<CountGoodCategory>.CreateInstance();
            AcceptChanges();
        }

        [MapIgnore]
        public CountGoodCategory Category
        {
            get { return (CountGoodCategory) StockCategory; }
            set { StockCategory = value; }
        }

        [MapIgnore]
        public override string Name
        {
            get { return Category != null ? Category.Name : Properties.Resources.DisplayError; }
            set { }
        }
    }

    [Serializable]
    public abstract class CountGoodCategory : Category
    {
        public static CountGoodCategory CreateInstance()
        {
            return Map.CreateInstance<CountGoodCategory>();
        }
    }

    #endregion
}
