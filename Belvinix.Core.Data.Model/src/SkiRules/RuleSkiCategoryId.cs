using System.ComponentModel;
using System.Resources;
using System.Xml.Serialization;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Соотвествие товару по категории
    /// </summary>
    [Caption("По категории")]
    public class RuleSkiCategoryId : SelectionSingleElement
    {
        /// <summary>
        /// These texts are not used by the code shown in this file.
        /// </summary>
        internal const string AnyInventory = "Любой инвентарь";

        internal const string AnyTicket = "Любой билет";

        internal const string AnyAbonement = "Любой абонемент";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="categoryId">Номер категории</param>
        public RuleSkiCategoryId(int categoryId)
        {
            CategoryId = categoryId;
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        public RuleSkiCategoryId()
        {
        }
       
        /// <summary>
        /// Номер категории в базе Барса
        /// </summary>
        [DisplayName("Номер категории")]
        [Description("Номер категории в базе Барс")]
        public int CategoryId { get; set; }

        /// <summary>
        /// Имя категории для отладки и вывода на экран
        /// </summary>
        [XmlIgnore]
        public string CategoryName { get; set; }

        /// <inheritdoc />
        protected override bool IsElementFits(IProduct product)
        {
            var product1 = product as AccountStock;
            // Only AccountStock products are matched, by the Id of their StockCategory; other
            // product types never fit.
            return product1 != null && product1.StockCategory.Id == CategoryId;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // CategoryName is not serialized, so after loading it is empty and the numeric id is
            // shown.
            return string.Format("Товар категории {0}", string.IsNullOrEmpty(CategoryName) ? CategoryId.ToString() : CategoryName);
        }
    }
}
