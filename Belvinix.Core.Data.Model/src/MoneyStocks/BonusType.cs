/*
 * Declares the abstract bonus type, a pay mean with a percent flag and an indicator. Its members
 * are abstract, so instances come from a created type, as TypeAccessor does in Bonus.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>Тип бонуса, решает расходуемый он, или нет, а также транслирует свою сущность на уровень ниже</summary>
    [System.Diagnostics.DebuggerDisplay("Category {StockType} #{Id}. IsPercent: {IsPercent}, Name: {Name}, Load: {LoadState}")]
    public abstract class BonusType : PayMean, IPercentable, IIndicate
    {
        /// <summary>
        /// Repeats the tail of this class's DebuggerDisplay format.
        /// </summary>
        internal const string DbgDisplayPostfix = " IsPercent: {IsPercent}, Name: {Name}, Load: {LoadState}";
        /// <summary>Процент</summary>
        public abstract bool IsPercent { get; set; }

        /// <summary>
        /// The indicator is stored in the AccessCode column and converted through Indicate.Mapper.
        /// </summary>
        [MapField("AccessCode")]
        [MemberMapper(typeof(Indicate.Mapper))]
        public abstract Indicate Indicator { get; set; }

        protected BonusType()
        {
        }
    }
}
