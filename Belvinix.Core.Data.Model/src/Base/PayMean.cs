using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Средство оплаты: категория стока, которой можно платить (деньги, бонусы, скидки, абонементы, билеты)
    /// </summary>
    public abstract class PayMean : Category
    {
    }

    /// <summary>
    /// Средство оплаты, действующее по временному шаблону (абонементы и билеты)
    /// </summary>
    public abstract class TimablePayMean : PayMean, ITimePattern
    {
        /// <summary>Временной шаблон (его Id хранят наследники как TimePatternId; при загрузке подставляется шаблон с этим Id)</summary>
        [Belvinix.Common.Misc.DataAccess.Base.Relation(IsToOne = true)]
        public abstract TimePattern TimePattern { get; set; }

        /// <summary>Расширенные параметры (хранятся сериализованными)</summary>
        [BLToolkit.Mapping.MemberMapper(typeof(Belvinix.Common.Misc.DataAccess.SerializationMapper))]
        public abstract PayMeanExtendedData ExtendedData { get; set; }
    }
}
