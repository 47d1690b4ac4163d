/*
 * Reports whether a StockName value is a classification. On the first call it scans every value's
 * field for ClassificationAttribute and keeps the matches in a static list that later calls
 * search.
 */
namespace Belvinix.Common.Attributes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Атрибут, указывающий что данное значение класификации StockName
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class ClassificationAttribute : System.Attribute
    {
        private static List<StockName> _cache;

        /// <summary>
        /// Является ли StockName классификацией
        /// </summary>
        /// <param name="stockName"></param>
        public static bool IsClassification(StockName stockName)
        {
            if (_cache == null)
            {
                var type = typeof(StockName);
                var cache = new List<StockName>();
                foreach (StockName p in Enum.GetValues(type))
                {
                    // When several fields share a number, GetName may return any of them. For
                    // example, 7 may give CountTicketType or TicketType, and both are marked.
                    var table = type.GetField(Enum.GetName(type, p)).GetCustomAttributes(typeof(ClassificationAttribute), false).FirstOrDefault();
                    if (table != null)
                    {
                        cache.Add(p);
                    }
                }
                // The list is stored only after the loop, so a non-null cache holds the complete
                // scan, and an empty result is never rescanned.
                _cache = cache;
            }
            // This is a linear search. For example, AbonementTimable returns true because it
            // equals AbonementType (4).
            return _cache.Contains(stockName);
        }

    }
}
