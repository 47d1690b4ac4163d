/*
 * Defines a packet type category. The check rule storage is linked through RuleId, TimeDelay holds
 * the expected minutes, and PayOnRead holds the prepay flag.
 */
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Model.Packets
{
    [Uploadable]
    [MapField("RuleId", "CheckRuleStorage.Id")]
    public abstract class PacketType : Category
    {
        [Relation]
        [InstanceType(typeof(InstancedEditableValue<SkiRuleDataObject>))]
        public abstract SkiRuleDataObject CheckRuleStorage { get; set; }
        [MapField("TimeDelay")]
        public abstract float ExpectedTimeMinutes { get; set; }
        [MapField("PayOnRead")]
        public abstract bool IsPrepayRequired { get; set; }

        /// <summary>
        /// Reads the rule from its storage and throws if CheckRuleStorage is null.
        /// </summary>
        public RuleBase CheckRule
        {
            get { return CheckRuleStorage.Rule; }
        }
    }
}
