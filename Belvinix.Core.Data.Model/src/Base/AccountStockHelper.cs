/*
 * Looks up stocks inside a ParentStockBase by stock type and category. The typed
 * FindAccountStockWithPrimaryProperty wraps its predicate and delegates to the Type-based
 * overload, which reduces a stock argument to its category and returns the lowest-Id match. The
 * amount and same-category helpers build on that lookup. AssertCategories compares two stocks'
 * categories, and FindAllAccountStockWithPrimaryProperty collects every typed stock with a given
 * category Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Core.Data.Model.Base
{
    public static class AccountStockHelper
	{
		public static T FindAccountStockWithPrimaryProperty<T> (this ParentStockBase parentStockBase, Stock primaryProperty, Func<T, bool> predicate = null)
			where T : AccountStock
        {

		    // The typed predicate is wrapped with an is-T check so it can run on untyped stocks,
		    // and the result is cast back with as, giving null when nothing matches.
		    return FindAccountStockWithPrimaryProperty(typeof (T), parentStockBase, primaryProperty,
		                                               predicate == null ? (Func<AccountStock, bool>) null : a => a is T && predicate((T) a)) as T;
        }

        public static AccountStock FindAccountStockWithPrimaryProperty(Type type, ParentStockBase parentStockBase, Stock primaryProperty, Func<AccountStock, bool> predicate = null)
        {
            // Missing arguments yield null rather than an exception.
            if  (primaryProperty == null || parentStockBase == null)
            {
                return null;
            }

            if (predicate == null)
            {
                predicate = _ => true;
            }


            // A stock passed as the key is replaced by its category, so callers can look up by
            // example.
            if (primaryProperty is AccountStock)
            {
                primaryProperty = (primaryProperty as AccountStock).StockCategory;
            }

            if (!(primaryProperty is Category))
            {
                throw new InvalidOperationException("primaryProperty is not a Category");
            }

            // Matches stocks of the requested type or a subtype whose category equals the key and
            // that pass the predicate; ordering by Id makes the lowest Id win among duplicates.
            return parentStockBase.AccountStocks
                .Where(t => TypeHelper.IsSameOrParent(type, t.GetType())  && primaryProperty.Equals(t.StockCategory) && predicate(t))
                .Select(t => t)
                .OrderBy(stock => stock.Id)
                .FirstOrDefault();
        }

        public static decimal GetAmountOfStockWithPrimaryProperty<T>(ParentStockBase parentStockBase, Stock primaryProperty, decimal defaultValue = 0)
			where T : AccountStock
        {
            T result = FindAccountStockWithPrimaryProperty<T>(parentStockBase, primaryProperty);

            if (result != null)
            {
                return result.Amount;
            }
            else
            {
                // With no matching stock, defaultValue is returned, so by default a missing stock
                // and a zero amount both read as 0.
                return defaultValue;
            }
        }

		public static AccountStock FindAccountStockWithSamePrimaryProperty(this ParentStockBase parentStockBase, AccountStock patternAccountStock, Func<AccountStock, bool> predicate = null)
        {
            Category category = patternAccountStock.StockCategory;

			if (category == null)
				throw new InvalidOperationException("Не найдено primary property");

            // Searches by the pattern's runtime type, so only stocks of that type or its subtypes
            // match.
            return FindAccountStockWithPrimaryProperty(patternAccountStock.GetType(), parentStockBase, category, predicate);
        }

        public static bool AssertCategories([NotNull]AccountStock src, [NotNull]AccountStock dest, bool throwException = true)
        {
            //NotNullAttribute в InJection проверяет только саму ссылку, не смотрит на проперти, чтобы они не были <null>
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }

            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            
            // Categories are compared with Equals on src's category, which must not be null.
            Category cateSrc = src.StockCategory, cateDest = dest.StockCategory;

//Удостоверимся, что категории источника совпадают с категориями назначения
            if (cateSrc.Equals(cateDest))
            {
                return true;
            }

            if (throwException)
            {
                throw new InvalidOperationException("Категории не совпадают");
            }

            return false;
        }

        public static List<T> FindAllAccountStockWithPrimaryProperty<T>(ParentStockBase parent, Category category) where T : AccountStock
        {
            // Compares category Ids rather than using Equals, and keeps every match, not only the
            // first.
            return parent.AccountStocks.OfType<T>().Where(a => a.StockCategory.Id == category.Id).ToList();
        }
    }
}
