/*
 * Defines an abstract account stock for money in a currency, where the currency is the stock's
 * category. The constructor sets a fresh currency, and Indicator reads through that currency.
 * Amount is rounded to two decimals on both write and read.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using System;
using Belvinix.Core.Data.Model.Interfaces;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>Элемент учета денежных средств</summary>
    public abstract class MoneyBase : CategoriedPassLimitedAccountStockBase, IIndicate
    {
        private decimal _amount;
        protected MoneyBase()
        {
            Currency = TypeAccessor<Currency>.CreateInstance();
            AcceptChanges();
        }

        /// <summary>Валюта</summary>
        [MapIgnore]
        public Currency Currency 
        {
            get
            {
                // The cast throws if the category is not a Currency.
                return (Currency)StockCategory;
            }
            set 
            { 
                StockCategory = value;
            } 
        }

        public override decimal Amount 
        {
            get
            {
                return Math.Round(_amount, 2);
            }
            set 
            { 
                // Math.Round defaults to banker's rounding, so 2.345 becomes 2.34 and 2.355
                // becomes 2.36.
                _amount = Math.Round(value, 2);
            } 
        }

        /// <summary>
        /// Индикатор валюты.
        /// </summary>
        public Indicate Indicator
        {
            get
            {
                return Currency.Indicator;
            }
            // Assignments are ignored, because the indicator comes from the currency.
            set
            {}
        }
    }
}
