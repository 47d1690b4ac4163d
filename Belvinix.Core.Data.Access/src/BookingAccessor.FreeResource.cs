/*
 * Finds a free resource of a category for one owner over a time range. It first builds a subquery
 * of booking target ids whose spans overlap the range. It then picks the lowest-Id active resource
 * that matches the requested stock types and name, has no pre-booking lasting past the start, and
 * is absent from that subquery.
 */
using System;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Resources;

namespace Belvinix.Core.Data.Access
{
  public abstract partial class BookingAccessor
  {
    /// <summary>
    /// Первый (по Id) действующий ресурс категории target у владельца, не заблокированный на atTime
    /// и без брони, пересекающей [atTime, toTime); number задаёт имя (номер) ресурса.
    /// </summary>
    public ResourceStockBase GetFirstFree(DbManager db, Resource target, DateTime atTime, DateTime toTime, SuperAccount owner, int? number, params StockName[] targets)
    {
      // Half-open overlap test, where a null To means the span is open-ended. For example, a span
      // from 10:00 to 12:00 does not block a range starting at 12:00, because To > atTime fails.
      var busy = from sp in db.GetTable<BookingSpan>()
                 join b in db.GetTable<Booking>() on sp.Booking.Id equals b.Id
                 where sp.From < toTime && (sp.To == null || sp.To > atTime)
                 select b.TargetId;
      // A null number means any name; otherwise the resource name must equal the number's text
      // exactly.
      var name = number == null ? null : number.ToString();
      // A null or empty targets array means any stock type is accepted.
      var all = targets == null || targets.Length == 0;

      // Returns null when no resource passes every filter.
      return (from r in db.GetTable<ResourceStockBase>()
              where r.Owner.Id == owner.Id && r.StockCategory.Id == target.Id && r.IsActive
                    && (all || targets.Contains(r.StockType))
                    && (r.PreBookedTill == null || r.PreBookedTill <= atTime)
                    && (name == null || r.Name == name)
                    && !busy.Contains(r.Id)
              orderby r.Id
              select r).FirstOrDefault();
    }
  }
}
