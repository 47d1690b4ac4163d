/*
 * Deletes pre-booked ActivityBookingInfo rows in one DELETE each: either every row whose hold has
 * expired, or the rows tied to one booking or its place reserve.
 */
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
  public abstract partial class ActivityBookingInfoAccessor
  {
    /// <summary>
    /// Удаляет все просроченные предварительные бронирования.
    /// </summary>
    public int DeletePreBooked(DbManager db)
    {
      // Expiry is judged by the database server's clock, not the application's, and the result is
      // the deleted row count.
      return db.GetTable<ActivityBookingInfo>()
        .Where(_ => _.BookingStatus == ActivityBookingInfoStatus.PreBooked && _.PreBookedTill < Sql.CurrentTimestamp)
        .Delete();
    }

    /// <summary>
    /// Удаляет предварительные бронирования того же резерва мест, что и info.
    /// </summary>
    public int DeletePreBooked(DbManager db, ActivityBookingInfo info)
    {
      // Without a reserve, 0 switches off the reserve match, so only the row with info.Id can be
      // deleted.
      var reserveId = info.PlaceReserve != null ? info.PlaceReserve.Id : 0;
      return db.GetTable<ActivityBookingInfo>()
        .Where(_ => _.BookingStatus == ActivityBookingInfoStatus.PreBooked && (_.Id == info.Id || reserveId != 0 && _.PlaceReserve.Id == reserveId))
        .Delete();
    }
  }
}
