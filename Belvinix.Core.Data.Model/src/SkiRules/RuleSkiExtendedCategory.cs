/*
 * Leaf rule that matches a receipt item by the runtime type of its stock's category: inventory,
 * abonement or ticket. Setting Category also caches its localized display name, which ToString
 * returns. Through the base class, matching claims the first unused item that fits.
 */
using System;
using System.ComponentModel;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Ticket;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Специализированная Категория товаров. Выполняет соответствие по типу объекта потомка <see cref="AccountStock"/> (<see cref="ProcatCategory"/>, <see cref="CountTicketType"/>, <see cref="AbonementType"/>)
    /// </summary>
    [Caption("По расширенной категории")]
    public class RuleSkiExtendedCategory : SelectionSingleElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="category">Категория товаров</param>
        public RuleSkiExtendedCategory(ExtendedCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        public RuleSkiExtendedCategory()
        {
        }


        /// <summary>
        /// Backing field; write it only through Category so that the cached name stays in step.
        /// </summary>
        private ExtendedCategory _category;

        private string _catName;

        /// <summary>
        /// Категория товаров
        /// </summary>
        [DisplayName("Категория")]
        [Description("Выберите имя расширенной категории товаров Барс из списка")]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ExtendedCategory Category
        {
            get { return _category; }
            set
            {
                _category = value;
                // Every assignment through this setter refreshes the name that ToString prints.
                _catName = LocalizedEnumConverter.EnumToString(_category);
            }
        }

        /// <inheritdoc />
        protected override bool IsElementFits(IProduct product)
        {
            // Products that are not stocks become null here, so they fail every supported case
            // instead of throwing.
            var product1 = product as AccountStock;
            switch (Category)
            {
                case ExtendedCategory.AnyInventory:
                    return product1 != null && product1.StockCategory is ProcatCategory;
                case ExtendedCategory.AnyAbonement:
                    return product1 != null && product1.StockCategory is AbonementType;
                case ExtendedCategory.AnyTicket:
                    return product1 != null && product1.StockCategory is CountTicketType;
                default:
                    // An unsupported value, including one read from XML, throws only when the
                    // first unused product is checked, not when the rule is built.
                    throw new NotSupportedException("Расширенная категория не поддерживается. " + Category);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Prints the cached name, which is null until Category has been set, so the result is
            // then an empty string.
            return string.Format("{0}", _catName);
        }
    }
}
