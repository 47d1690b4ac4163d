using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для категории услуги
    /// </summary>
    public class ProcatCategoryView : IObjectView
    {
        /// <summary>
        /// Object must be a LookupInterface and must be set before the category is read.
        /// </summary>
        private LookupInterface _lookupInterface;

        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public ProcatCategory ProcatCategory
        {
            // Null for folders and for stocks that are not a ProcatCategory.
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is ProcatCategory ? (ProcatCategory)_lookupInterface.Stock : null; }
            set
            {
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is ProcatCategory)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
