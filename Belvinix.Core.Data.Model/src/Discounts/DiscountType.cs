/*
 * Discount type category for a club, tied to a check rule kept in CheckRuleStorage and mapped from
 * the RuleId column; CheckRule reads the rule from that storage. IsPercent marks percentage
 * discounts, and ExternalId is persisted in the PrepayAmount column.
 */
using System.Diagnostics;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.Aspects;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Model.Discounts
{
    /// <summary>
    /// Тип скидки для клуба.
	/// Позволяет настроить доступ на проходную и влияет на оплату депозита.
    /// </summary>
    [DebuggerDisplay("Category {StockType} #{Id}." + DbgDisplayPostfix)]
    [MapField("RuleId", "CheckRuleStorage.Id")]
    [Accounting.Uploadable]
    public abstract class DiscountType : PayMean, IPercentable
    {
        /// <summary>
        /// Shared debugger-display suffix, appended after the category and id text in the attribute
        /// above.
        /// </summary>
        internal const string DbgDisplayPostfix = " %={IsPercent} Name: {Name}, Load: {LoadState}";
        
        protected DiscountType()
        {
        }

        public abstract bool IsPercent { get; set; }

        [InstanceType(typeof (InstancedEditableValue<SkiRuleDataObject>))]
        [Relation]
        public abstract SkiRuleDataObject CheckRuleStorage { get; set; }
        [MapField("PrepayAmount")]
        public abstract int ExternalId { get; set; }

        public RuleBase CheckRule { get { return CheckRuleStorage.Rule;}}
    }

}
