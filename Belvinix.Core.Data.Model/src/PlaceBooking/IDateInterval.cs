/*
 * Describes a date range whose end may be null and that can test whether it overlaps another
 * range.
 */
using System;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
	public interface IDateInterval
    {
        DateTime From { get; set; }

        DateTime? To { get; set; }

        bool IsIntersects(IDateInterval intervalToCompare, bool includeEdges = false);
    }
}
