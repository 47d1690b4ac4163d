/*
 * Exposes the count-goods category stored in a LookupInterface entry for binding. Returns null for
 * folders and other stock types, and only allows replacing a category that is already there.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    public class CountGoodsCategoryView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// A value that is not a LookupInterface throws InvalidCastException. After null is
        /// assigned, CountGoodsCategory cannot be read.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public CountGoodCategory CountGoodsCategory
        {
            // Null unless the entry is a non-folder holding a CountGoodCategory.
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is CountGoodCategory ? (CountGoodCategory)_lookupInterface.Stock : null; }
            set
            {
                // Swapping in a new category is allowed only over an existing one; anything else
                // throws.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is CountGoodCategory)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
