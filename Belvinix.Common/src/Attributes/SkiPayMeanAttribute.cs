/*
 * Reports whether a StockName value is a means of payment. The first call scans each value's field
 * for SkiPayMeanAttribute and caches the matches, and later calls search the cached list.
 */
namespace Belvinix.Common.Attributes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Атрибут, указывающий что данное значение StockName - средство платежа
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class SkiPayMeanAttribute : System.Attribute
    {
        private static List<StockName> _cache;

        /// <summary>
        /// Является ли StockName средством оплаты
        /// </summary>
        /// <param name="stockName"></param>
        public static bool IsPay(StockName stockName)
        {
            if (_cache == null)
            {
                var type = typeof(StockName);
                var cache = new List<StockName>();
                foreach (StockName p in Enum.GetValues(type))
                {
                    // GetName may pick any alias of a shared number, so the result relies on
                    // aliases repeating the attributes. For example, Pay equals MoneyPledge (22),
                    // which is marked, so IsPay(Pay) is true.
                    var table = type.GetField(Enum.GetName(type, p)).GetCustomAttributes(typeof(SkiPayMeanAttribute), false).FirstOrDefault();
                    if (table != null)
                    {
                        cache.Add(p);
                    }
                }
                _cache = cache;
            }
            // Money (1), MoneyPledge (22) and Discount (29) return true, and unmarked numbers such
            // as Electronate_Money return false.
            return _cache.Contains(stockName);
        }

    }
}
