/*
 * Reports whether a StockName value is transparent. A static constructor fills a hash set once,
 * before the first use, with every value whose field carries TransparrentAttribute.
 */
namespace Belvinix.Common.Attributes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Atribute for transparrent stock because of performance
    /// Default implementation of StockNamer/ss rather slowly        
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class TransparrentAttribute : System.Attribute
    {
        private static readonly HashSet<StockName> _cache;

        static TransparrentAttribute()
        {
            _cache = new HashSet<StockName>();

            var type = typeof(StockName);
            foreach (StockName p in Enum.GetValues(type))
            {
                // GetName returns one alias per number, so BookingAccount and BookingAccountStock
                // must both carry the attribute.
                var table = type.GetField(Enum.GetName(type, p)).GetCustomAttributes(typeof(TransparrentAttribute), false).FirstOrDefault();
                if (table != null)
                {
                    _cache.Add(p);
                }
            }
        }

        /// <summary>
        /// Is stock tranaparrent
        /// </summary>
        public static bool IsTransparrent(StockName stock)
        {
            // The hash lookup is constant time, and only 62 and 63, under any of their names,
            // return true.
            return _cache.Contains(stock);
        }
    }
}
