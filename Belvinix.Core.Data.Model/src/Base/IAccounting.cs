/*
 * Contract for objects with a readable and writable decimal Amount.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Core.Data.Model.Base
{
    public interface IAccounting
    {
        decimal Amount { get; set; }
    }
}
