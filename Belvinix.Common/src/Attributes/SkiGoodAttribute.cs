/*
 * Reports whether a StockName value is a good. The first call lists every value whose field
 * carries SkiGoodAttribute, and later calls search that list.
 */
namespace Belvinix.Common.Attributes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Атрибут, указывающий что данное значение StockName - товар
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class SkiGoodAttribute : System.Attribute
    {
        private static List<StockName> _cache;

        /// <summary>
        /// Является ли StockName товаром
        /// </summary>
        /// <param name="stockName"></param>
        public static bool IsGood(StockName stockName)
        {
            if (_cache == null)
            {
                var type = typeof(StockName);
                var cache = new List<StockName>();
                foreach (StockName p in Enum.GetValues(type))
                {
                    // For a shared number, GetName picks one alias. The test holds because aliases
                    // repeat the attributes of the field they copy, so Ticket (6) yields false and
                    // TicketStock (8) yields true.
                    var table = type.GetField(Enum.GetName(type, p)).GetCustomAttributes(typeof(SkiGoodAttribute), false).FirstOrDefault();
                    if (table != null)
                    {
                        cache.Add(p);
                    }
                }
                // The list is stored only once the scan finishes.
                _cache = cache;
            }
            // Values with no attribute, such as Goods (115), return false.
            return _cache.Contains(stockName);
        }

    }
}
