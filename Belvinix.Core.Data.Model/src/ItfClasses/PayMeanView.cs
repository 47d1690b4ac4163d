/*
 * Exposes the PayMean stored in a LookupInterface entry for binding. Folders and other stock types
 * read as null, and only an existing PayMean can be replaced.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над PayMean над LookupInterface
    /// </summary>
    public class PayMeanView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// Any value other than a LookupInterface fails the cast with InvalidCastException.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public PayMean PayMean
        {
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is PayMean ? (PayMean)_lookupInterface.Stock : null; }
            set
            {
                // Replacement is refused with InvalidOperationException unless the entry is a
                // non-folder already holding a PayMean.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is PayMean)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
