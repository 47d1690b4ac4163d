#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Attributes;
using ALVITIA.Common.Caption;

#endregion

namespace Belvinix.Common
{
	/// <summary>
	/// Расширения для работы с перечислением StockName
	/// </summary>
	public static class StockNameExtension
	{
// ReSharper disable InconsistentNaming

		#region Состояние и свойства

		private static List<StockName> _goods;
		private static List<StockName> _pays;
		private static List<StockName> _categories;
		/// <summary>
		/// Lazy lists built on first use. They are not locked, so concurrent first calls may each
		/// build a list; the results are the same.
		/// </summary>
		private static StockName[] _transparrent;
		private static ConcurrentDictionary<StockName, StockName> _categoryCache = new ConcurrentDictionary<StockName, StockName>();

		/// <summary>
		/// Returned by reference from TimableCategories, so a change made by a caller is seen by
		/// every later caller.
		/// </summary>
		private static List<StockName> _timableCategories = new List<StockName>
		{
			StockName.ProcatCategory, //Номенклатуры
			StockName.PaidZone, //Зал installation
			StockName.Resource //Оборудования, Разные Шайбы, оркструктуры и аренда
		};

		#endregion

		#region PUBLIC STATIC

		/// <summary>
		/// Является ли товаром.
		/// </summary>
		/// <param name="val">Проверяемое значение перечисления.</param>
		/// <returns>true - товар, иначе false.</returns>
		public static bool IsGood(this StockName val)
		{
			return SkiGoodAttribute.IsGood(val);
		}

		/// <summary>
		/// Является ли средством оплаты.
		/// </summary>
		/// <param name="val">Проверяемое значение перечисления.</param>
		/// <returns>true - средство оплаты, иначе false.</returns>
		public static bool IsPay(this StockName val)
		{
			return SkiPayMeanAttribute.IsPay(val);
		}

		/// <summary>
		/// Является ли классификацией.
		/// </summary>
		/// <param name="val">Проверяемое значение перечисления.</param>
		/// <returns>true - классификация, иначе false.</returns>
		public static bool IsClassification(this StockName val)
		{
			return ClassificationAttribute.IsClassification(val);
		}

		/// <summary>
		/// Возвращает единицу измерения для помощи.
		/// </summary>
		/// <param name="val">Помощь.</param>
		/// <returns>Единие измерения.</returns>
		public static string Measure(this StockName val)
		{
			return MesaureAttribute.GetMeasure(val);
		}

		/// <summary>
		/// Является ли штучным помещем
		/// </summary>
		/// <param name="val">Проверяемое значение перечисления.</param>
		/// <returns>true - штучный помещь, иначе false.</returns>
		public static bool IsCount(this StockName val)
		{
			// Compares against the literal measure string "Count" exactly, so case and spelling
			// matter.
			return MesaureAttribute.GetMeasure(val) == "Count";
		}

		/// <summary>
		/// Является ли отчечислимым помещем
		/// </summary>
		/// <param name="val">Проверяемое значение перечисления.</param>
		/// <returns>true - штучный помещь, иначе false.</returns>
		public static bool IsTransparrent(this StockName val)
		{
			return MesaureAttribute.GetMeasure(val) == "Count";
		}

		/// <summary>
		/// Получение товаров.
		/// </summary>
		/// <param name="predicate">Фильтр, по которому возвращаются товары.</param>
		/// <returns>Товары.</returns>
		public static List<StockName> Goods(Func<StockName, bool> predicate = null)
		{
			if (_goods == null)
			{
				// Without a predicate the cached list itself is returned and callers share it.
				// With a predicate a new list is returned.
				_goods = (from object val in Enum.GetValues(typeof(StockName))
						 where (val as StockName?) != null && ((StockName)val).IsGood()
						 select (StockName)val).Distinct().ToList();
			}
			if (predicate == null)
				return _goods;
			return _goods.Where(predicate).ToList();
		}

		/// <summary>
		/// Получение средств оплаты.
		/// </summary>
		/// <param name="predicate">Фильтр, по которому возвращаются средства оплаты.</param>
		/// <returns>Средства оплаты.</returns>
		public static List<StockName> Pays(Func<StockName, bool> predicate = null)
		{
			if (_pays == null)
			{
				_pays = (from object val in Enum.GetValues(typeof(StockName))
						where (val as StockName?) != null && ((StockName)val).IsPay()
						select (StockName)val).Distinct().ToList();
			}
			if (predicate == null)
				return _pays;
			return _pays.Where(predicate).ToList();
		}

		/// <summary>
		/// Получение категорий.
		/// </summary>
		/// <param name="predicate">Фильтр, по которому возвращаются категории.</param>
		/// <returns>Категории.</returns>
		public static List<StockName> Categories(Func<StockName, bool> predicate = null)
		{
			if (_categories == null)
			{
				_categories = (from object val in Enum.GetValues(typeof(StockName))
				              where (val as StockName?) != null && ((StockName)val).IsClassification()
				              select (StockName)val).Distinct().ToList();
			}
			if (predicate == null)
				return _categories;
			return _categories.Where(predicate).ToList();
		}

		/// <summary>
		/// Является ли категоризируемым.
		/// </summary>
		/// <param name="category">Категория.</param>
		/// <returns>Категоризованные механизмы.</returns>
		public static List<StockName> GetCategoryTargets(this StockName category)
		{
			// Only values that are classifications are accepted. Anything else throws.
			if (!category.IsClassification())
				throw new ArgumentException("category");
			return SkiCategoryAttribute.GetCategorized(category).ToList();
		}

		/// <summary>
		/// Получение категории.
		/// </summary>
		/// <param name="stock">Помещь категорию которой необходимо получить.</param>
		/// <returns>Категория.</returns>
		public static StockName GetCategory(this StockName stock)
		{
			// Only goods and pay means have a category.
			if(!stock.IsGood() && !stock.IsPay())
				throw new ArgumentException("stock");
			StockName category;
			if (_categoryCache.TryGetValue(stock, out category))
				return category;
			// Single requires that exactly one category lists this stock. If none does, or two do,
			// it throws, and nothing is cached.
			var categ = Categories(m => m.GetCategoryTargets().Contains(stock)).Single();
			_categoryCache[stock] = categ;
			return categ;
		}

		/// <summary>
		/// Получение помещь, которые возвращаются.
		/// </summary>
		/// <param name="predicate">Фильтр механизмов.</param>
		/// <returns>Помещь, которые возвращаются.</returns>
		public static IEnumerable<StockName> Transparrent(Func<StockName, bool> predicate = null)
		{
			// Unlike the other lazy sets this one is an array, and the predicate result is a lazy
			// sequence.
			if (_transparrent == null)
			{
				_transparrent = (from object val in Enum.GetValues(typeof(StockName))
				                where (val as StockName?) != null && ((StockName)val).IsTransparrent()
				                select (StockName)val).Distinct().ToArray();
			}
			if (predicate == null)
				return _transparrent;
			return _transparrent.Where(predicate);
		}

		public static List<StockName> TimableCategories()
		{
			return _timableCategories;
		}

		#endregion

		// ReSharper restore InconsistentNaming
	}
}
