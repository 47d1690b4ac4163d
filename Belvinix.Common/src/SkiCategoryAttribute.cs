/*
 * Marks StockName enum fields with the StockName values they group as a category, and reads those
 * marks back by reflection on the enum field named after a value. GetCategorized caches each
 * answer in a shared concurrent dictionary, while IsCategory reflects again on every call.
 */
#region
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Attributes;

#endregion

namespace Belvinix.Common
{
	/// <summary>
	/// Категоризирует help для создания категорий в каталоге
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public sealed class SkiCategoryAttribute : Attribute
	{
		#region Поля и свойства

		private readonly StockName[] _categorizedType;
		private static ConcurrentDictionary<StockName, StockName[]> _categorized = new ConcurrentDictionary<StockName, StockName[]>();
		/// <summary>
		/// Типы, которые категоризирует данный help.
		/// </summary>
		public StockName[] CategorizedType
		{
			get { return _categorizedType; }
		}

		#endregion

		#region Конструкторы и методы

		/// <summary>
		/// Категоризирует help для создания категорий в каталоге.
		/// </summary>
		/// <param name="categorizedType">Типы, которые категоризирует данный help.</param>
		public SkiCategoryAttribute(params StockName[] categorizedType)
		{
			// The params array is stored as given, and the same array is later handed out by
			// CategorizedType and GetCategorized.
			_categorizedType = categorizedType;
		}

		private static IEnumerable<SkiCategoryAttribute> GetAttrs(StockName category)
		{
			Type stockNameType = typeof (StockName);
			return (from object attr in stockNameType.GetField(Enum.GetName(stockNameType, category)).GetCustomAttributes(typeof (SkiCategoryAttribute), false) select attr as SkiCategoryAttribute);
		}

		public static StockName[] GetCategorized(StockName category)
		{
			StockName[] res;
			if (_categorized.TryGetValue(category, out res))
				return res;
			var cat = GetAttrs(category).FirstOrDefault();
			// A value without the attribute yields an empty array, which is cached as well, so
			// repeated misses skip reflection.
			res = cat != null ? cat.CategorizedType : new StockName[] { };
			// Two threads may compute the same entry at once, but both store equal results, so the
			// indexer's overwrite is harmless.
			_categorized[category] = res;
			return res;
		}

		public static bool IsCategory(StockName category)
		{
			return GetAttrs(category).FirstOrDefault() != null;
		}

		#endregion
	}
}
