/*
 * Persistent category type for abonements, built on TimablePayMean. It holds the pass and day
 * limits, the delay, the indicator, two tags mapped by their ids, and the default amount in
 * minutes. Instances are produced by the BLToolkit mapper, because the class is abstract.
 */
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Abonements
{
    /// <summary>
    /// Тип абонемента
    /// </summary>
    [Accounting.Uploadable]
    [MapField("TagId", "Tag.Id")]
    [MapField("Tag2Id", "Tag2.Id")]
    public abstract class AbonementType : TimablePayMean, IIndicate, ITimeDelay, ITag, IPassLimitPattern, IAllwaysGenerate
    {
        public abstract bool AllowAutoSell { get; set; }

        [MapField("ExpectedExitMinutes")]
        public abstract decimal DefaultAmountInMinutes { get; set; }

        public abstract Tag Tag { get; set; }

        public abstract Tag Tag2 { get; set; }

        [Parameter(false)]
        public abstract bool AllwaysGenerate { get; set; }

        public abstract int? SeasonTemplateId { get; set; }

        [Parameter(1)]
        public abstract float TimeDelay { get; set; }

        public abstract int Passes { get; set; }

        public abstract int Days { get; set; }

        [MapField("AccessCode")]
        [MemberMapper(typeof(Indicate.Mapper))]
        public abstract Indicate Indicator { get; set; }

        [MapIgnore]
        public bool DenyAmount
        {
            // True when the default amount is zero or negative.
            get { return DefaultAmountInMinutes <= 0m; }
            // Setting true writes 0 and setting false writes 60, so an earlier value such as 90
            // becomes 60 after DenyAmount = false.
            set { DefaultAmountInMinutes = value ? 0 : 60; }
        }

        public int TimePatternId
        {
            // Reads and writes the Id of the TimePattern object itself, so TimePattern must be
            // non-null.
            get { return TimePattern.Id; }
            set { TimePattern.Id = value; }
        }

        public static AbonementType CreateInstance()
        {
            // BLToolkit's Map builds a concrete subclass that implements the abstract properties.
            return Map.CreateInstance<AbonementType>();
        }

        protected AbonementType()
        {
        }
    }
}
