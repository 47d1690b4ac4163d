/*
 * Presents the currency held by a LookupInterface entry for binding. Folders and non-currency
 * stocks read as null, and only an entry that already holds a currency can have it replaced.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для Валюты
    /// </summary>
    public class CurrencyView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// The cast makes any non-LookupInterface assignment throw InvalidCastException.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public Currency Currency
        {
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is Currency ? (Currency)_lookupInterface.Stock : null; }
            set
            {
                // Assignment to a folder or to a non-currency entry ends in
                // InvalidOperationException instead of overwriting the stock.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is Currency)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
