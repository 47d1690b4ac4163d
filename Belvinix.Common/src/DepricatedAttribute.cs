using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvinix.Common
{
	/// <summary>
	/// Аттрибут, обозначающий, что значение help устарело, временно или постоянно
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public sealed class DepricatedAttribute : Attribute
	{
		/// <summary>
		/// Filled on the first call to IsDepricated and then reused. It is never rebuilt, so
		/// attributes on the enum are read once per process.
		/// </summary>
		private static List<StockName> _cache;

		/// <summary>
		/// Устарело ли значение help.
		/// Значение устарело, временно или постоянно
		/// </summary>
		/// <param name="stockName">Проверяемое значение help</param>
		/// <returns>true - help значение устарело, иначе false</returns>
		public static bool IsDepricated(StockName stockName)
		{
			if (_cache == null)
			{
				var stockNameType = typeof(StockName);
				var cache = new List<StockName>();
				// Every StockName value is checked. A value counts as deprecated only if its enum
				// field carries DepricatedAttribute.
				foreach (StockName stock in System.Enum.GetValues(stockNameType))
				{
					var depData = stockNameType.GetField(System.Enum.GetName(stockNameType, stock)).GetCustomAttributes(typeof(DepricatedAttribute), false).FirstOrDefault();
					if (depData != null)
						cache.Add(stock);
				}
				_cache = cache;
			}
			// An unknown or unmarked value is not in the cache, so it returns false.
			return _cache.Contains(stockName);
		}
	}
}
