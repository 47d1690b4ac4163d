using System.Xml.Serialization;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    ///     Расширенные параметры средства оплаты
    /// </summary>
    [XmlType(AnonymousType = true)]
    public abstract class PayMeanExtendedData : CategoryExtendedDataBase
    {
        /// <summary>Шаблон карты для онлайн-продажи (ShablonsCardType.Id)</summary>
        public abstract int OnlineTemplateId { get; set; }
    }
}
