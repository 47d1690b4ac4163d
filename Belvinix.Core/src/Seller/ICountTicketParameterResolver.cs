/*
 * Supplies sale parameters as delegates for payer, cost, sell time, timing schedules and discount
 * data, so each value is produced only when the caller invokes it.
 */
namespace Belvinix.Core.Seller
{
    using System;
    using System.Collections.Generic;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Seller;

    public interface ICountTicketParameterResolver : IParameterResolver
    {
        Func<SuperAccount> Payer { get; }

        Func<decimal> Cost { get; }

        Func<DateTime?> SellTime { get; }

        Func<List<TimingSchedule>> TimingSchedules { get; }

        Func<IEnumerable<DiscountData>> DiscountData { get; }
    }
}
