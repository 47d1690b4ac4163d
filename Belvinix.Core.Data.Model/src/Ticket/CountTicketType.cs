/*
 * Category for a kind of count ticket: use limit, passes, days, time delay, tags and access
 * indicator, plus the base class's time pattern exposed by its id.
 */
using System;
using System.Diagnostics;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Model.Ticket
{
    /// <summary>
    /// The MapField attributes bind the TagId and Tag2Id columns to the Id of the Tag and Tag2
    /// objects.
    /// </summary>
    [Serializable]
    [Uploadable]
    [MapField("TagId", "Tag.Id")]
    [MapField("Tag2Id", "Tag2.Id")]
    [DebuggerDisplay(@"Id={Id} TicketType={Name} MaxTimes={MaxTimes}")]
    public abstract class CountTicketType : TimablePayMean, IIndicate, ITimeDelay, ITag, IPassLimitPattern, IAllwaysGenerate
    {
        /// <summary>
        /// Exposes the TimePattern's Id as a flat int; TimePattern must be non-null for either
        /// accessor.
        /// </summary>
        public int TimePatternId
        {
            get { return TimePattern.Id; }
            set { TimePattern.Id = value; }
        }

        public abstract Tag Tag { get; set; }

        public abstract Tag Tag2 { get; set; }

        public abstract int MaxTimes { get; set; }

        /// <summary>
        /// Parameter supplies the value the generated property starts with: false here, and 0 for
        /// TimeDelay.
        /// </summary>
        [Parameter(false)]
        public abstract bool AllwaysGenerate { get; set; }

        [Parameter(0)]
        public abstract float TimeDelay { get; set; }

        public abstract int Passes { get; set; }

        public abstract int Days { get; set; }

        /// <summary>
        /// The AccessCode column is converted to and from Indicate by Indicate.Mapper.
        /// </summary>
        [MapField("AccessCode"), MemberMapper(typeof(Indicate.Mapper))]
        public abstract Indicate Indicator { get; set; }
    }
}
