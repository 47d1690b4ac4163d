using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.Validation;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.Mapping;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Категория сущности
    /// </summary>
    [MapField("CategoryId", "Id")]
    [TableName("Category")]
    [DebuggerDisplay(DbgDisplayPrefix + DbgDisplayPostfix)]
    public abstract class Category  : TypableStockBase, INamedEntity
    {
        /// <summary>
        /// The prefix and postfix are kept separate so derived types can insert their own fields
        /// between them in DebuggerDisplay.
        /// </summary>
        internal const string DbgDisplayPrefix = "Category {StockType} #{Id}.";
        internal const string DbgDisplayPostfix = " Name: {Name}, Load: {LoadState}";
        /// <summary>
        /// Имя стока
        /// </summary>
        [DisplayName("Имя")]
        [MaxLength(100)]
        [Required]
        [MinValue(1)]
        [Trimmable]
        public abstract string Name { get; set; }
        /// <summary>
        /// NN is a mapped abstract property like Name, implemented by the generated type.
        /// </summary>
        public abstract string NN { get; set; }

        /// <summary>
        /// Получить первый AccountStock по заданной категории , т.е. первого с заданной категорией
        /// </summary>
        /// <param name="category">Категория</param>
        /// <param name="source">Исходный список, в котором будет производиться поиск</param>
        /// <returns>AccountStock</returns>
        public static T GetFirstStockByCategory<T>(Category category, IEnumerable<AccountStock> source)
            where T : AccountStock
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (category == null)
                throw new ArgumentNullException("category");

            // Matches on category Id rather than reference, so separately loaded instances of the
            // same category match. Throws if a stock's StockCategory is null.
            return source.OfType<T>().FirstOrDefault(categorized => categorized.StockCategory.Id == category.Id);
        }

        /// <summary>
        /// Получить список AccountStock с заданной категорией
        /// </summary>
        /// <param name="category">Категория</param>
        /// <param name="stocks">список счетных стоков</param>
        /// <typeparam name="TMapperCategory"></typeparam>
        /// <returns>Список счетных стоков TMapperCategory с категорией string source</returns>
        public static List<TMapperCategory> GetStocksByCategory<TMapperCategory>(Category category, IEnumerable<AccountStock> stocks)
            where TMapperCategory : AccountStock
        {
            if (stocks == null)
                throw new ArgumentNullException("stocks");
            if (category == null)
                throw new ArgumentNullException("category");

            // Returns an empty list when nothing matches; null arguments throw before any
            // enumeration.
            return
                stocks.OfType<TMapperCategory>()
                    .Where(categorized => categorized.StockCategory.Id == category.Id).ToList();
        }

        /// <summary>
        /// Получить первый AccountStock по заданной категории , т.е. первого с заданной категорией
        /// </summary>
        /// <param name="source">Исходный список, в котором будет производиться поиск</param>
        /// <returns>AccountStock</returns>
        public T GetFirstStockByCategory<T>(IEnumerable<AccountStock> source)
            where T : AccountStock
        {
            // Instance shortcuts pass this as the category, so the null-category check can never
            // fire through them.
            return GetFirstStockByCategory<T>(this, source);
        }

        /// <summary>
        /// Получить список AccountStock с заданной категорией
        /// </summary>
        /// <param name="source">Исходный список, в котором будет производиться поиск</param>
        /// <typeparam name="TMapperCategory"></typeparam>
        /// <returns>Список счетных стоков TMapperCategory с категорией string source</returns>
        public List<TMapperCategory> GetStocksByCategory<TMapperCategory>(IEnumerable<AccountStock> source)
            where TMapperCategory : AccountStock
        {
            return GetStocksByCategory<TMapperCategory>(this, source);
        }

        /// <summary>
        /// Non-generic form for callers that want every AccountStock type.
        /// </summary>
        public static List<AccountStock> GetStocksByCategory(Category category, IEnumerable<AccountStock> stocks)
        {
            return GetStocksByCategory<AccountStock>(category, stocks);
        }

        /// <summary>
        /// Есть ли среди целевых стоков хотя бы один GOOD 
        /// </summary>
        [MapIgnore]
        public bool HasGood
        {
            // Targets come from the StockType extension; a category with no targets yields false
            // for both HasGood and HasPay.
            get { return StockType.GetCategoryTargets().Any(a=> a.IsGood());}
        }

        /// <summary>
        /// Есть ли среди целевых стоков хотя бы один PAY 
        /// </summary>
        [MapIgnore]
        public bool HasPay
        {
            get { return StockType.GetCategoryTargets().Any(a => a.IsPay()); }
        }

        /// <summary>
        /// Получить целевые сточки для категории
        /// </summary>
        [MapIgnore]
        public List<StockName> TargetAccountStocks
        {
            // A new list is computed on every read, so changes to it are not kept.
            get { return StockType.GetCategoryTargets(); }
        }
    }
}
