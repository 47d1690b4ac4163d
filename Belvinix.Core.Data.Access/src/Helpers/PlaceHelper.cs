/*
 * Checks whether a quantity can be booked on a place within an activity schedule, and builds a
 * place's display name from its ancestors. The main CanBookPlace compares booked-plus-reserved
 * counts with the Quantity summed over the schedule's place tree. One overload discards the
 * message, and another loads the place and schedule by id inside a single DbManager.
 */
using System;
using System.Text;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Data;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access.Helpers
{
  public static class PlaceHelper
  {
    public static bool CanBookPlace(Place place, ActivitySchedule schedule, decimal bookingQty, DateTime operationTime,
      DbManager db = null, ActivityBookingInfo abi = null, decimal inprocessQty = 0)
    {
      string message;
      return CanBookPlace(place, schedule, bookingQty, operationTime, db, abi, inprocessQty, out message);
    }

    public static bool CanBookPlace(Place place, ActivitySchedule schedule, decimal bookingQty, DateTime operationTime,
      DbManager db, ActivityBookingInfo abi, decimal inprocessQty, out string message)
    {
      BookingContract.IsCommited(place);
      BookingContract.IsCommited(schedule);

      // Only a manager created here is disposed in finally.
      var shouldDispose = db == null;
      try
      {
        db = db ?? new DbManager();
        var scheduleAccessor = ActivityScheduleAccessor.CreateInstance(db);

        decimal bookedAndReservedCountOnPlace = scheduleAccessor.GetBookedAndReservedCount(db, operationTime, false, place, schedule.Id);
        // Removes an existing booking's own quantity so that re-checking it does not count it
        // twice: 5 booked, including an abi of 2, leaves 3.
        if (abi != null)
          bookedAndReservedCountOnPlace -= abi.Quantity;

        // A sub-place that is already full fails before any totals are checked, for example
        // Quantity 3 with 3 booked. bookingQty is not added here.
        if (place.Id != schedule.Place.Id && bookedAndReservedCountOnPlace >= place.Quantity)
        {
          message = "Место занято или зарезервировано";
          return false;
        }

        var placeQty = new SqlQueryEx().SelectSumByTreeRoot<Place, int>(db, _ => _.Quantity, schedule.Place.Id);

        if (place.Id == schedule.Place.Id)
        {
          // For the schedule's own place, inprocessQty is not counted. With placeQty 10, 6 booked
          // and a reserve of 2, bookingQty 2 is accepted (10 ≤ 10) and 3 is rejected.
          var result = bookedAndReservedCountOnPlace + bookingQty + schedule.ReserveQuantity <=
                       placeQty;

          message = result ? string.Empty : "Место занято или зарезервировано";
          return result;
        }
        else
        {

          // For a sub-place, the count is taken across the whole schedule with no place filter,
          // and inprocessQty is added to the total.
          decimal bookedAndReservedCount = scheduleAccessor.GetBookedAndReservedCount(db, operationTime, false, (Place)null, schedule.Id);
          if (abi != null)
            bookedAndReservedCount -= abi.Quantity;

          var result = bookedAndReservedCount + bookingQty + inprocessQty + schedule.ReserveQuantity <= placeQty;
          message = result ? string.Empty : "Место зарезервировано";
          return result;
        }
      }
      finally
      {
        if (shouldDispose && db != null)
          db.Dispose();
      }
    }


    public static bool CanBookPlace(int placeId, int activityScheduleId, decimal bookingQuantity, DateTime operationTime,
      decimal inprocessQty, out string message)
    {
      using (var db = new DbManager())
      {
        var place = StockDataAccess<Place, PlaceAccessor>.CreateInstance().SelectByKey(db, placeId);
        var schedule = StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>.CreateInstance().SelectByKey(db, activityScheduleId);

        return CanBookPlace(place, schedule, bookingQuantity, operationTime, db, null, inprocessQty, out message);
      }
    }

    /// <summary>
    /// Формирует полный строковый адрес для переданного места
    /// </summary>
    /// <param name="placeId"></param>
    /// <param name="delimiter"></param>
    /// <returns></returns>
    public static string GetPlaceFullName(int placeId, string delimiter = " ")
    {
      var place = StockDataAccess<Place, PlaceAccessor>.CreateInstance().SelectByKeyWithParentsToRoot(placeId);
      return GetPlaceFullName(place, delimiter);
    }


    /// <summary>
    /// Формирует полный строковый адрес для переданного места
    /// </summary>
    /// <param name="place"></param>
    /// <param name="delimiter"></param>
    /// <returns></returns>
    public static string GetPlaceFullName(Place place, string delimiter = " ")
    {
      var currentPlace = place;
      StringBuilder sb = new StringBuilder();
      // Walks from the place up through Parent and stops at null or at the first uncommitted
      // place. Each name is inserted at the front, so the root comes first.
      for (Place curr = currentPlace; curr != null && curr.IsCommitted; curr = curr.Parent)
      {
        sb.Insert(0, delimiter + curr.Name);
      }
      // Drops the leading delimiter: Building, Floor and Room joined with "/" give
      // "/Building/Floor/Room", which becomes "Building/Floor/Room". An empty builder is left
      // unchanged.
      if (sb.Length >= delimiter.Length)
      {
        sb.Remove(0, delimiter.Length);
      }
      return sb.ToString();
    }
  }
}
