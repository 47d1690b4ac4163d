/*
 * Payment means used as the category of money pledges. It adds a time delay that starts at 0, pass
 * and day counts, and an Indicator stored in the AccessCode column through Indicate.Mapper.
 */
using Belvinix.Core.Data.Model.Base;

using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>
    /// Категория залогов.
    /// </summary>
    public abstract class Currency : PayMean, IIndicate, ITimeDelay, IPassLimitPattern
    {
        [Parameter(0)]
        public abstract float TimeDelay { get; set; }

        public abstract int Passes { get; set; }

        public abstract int Days { get; set; }

        [MapField("AccessCode")]
        [MemberMapper(typeof(Indicate.Mapper))]
        public abstract Indicate Indicator { get; set; }
    }
}
