/*
 * Finds places that are free for an activity schedule. It takes each place loaded for the schedule
 * as the root of a branch, keeps the positive-quantity part of that branch, and compares it with
 * bookings whose time overlaps the schedule. A place counts as free when no overlapping booking
 * names it, or when its Quantity is greater than the summed quantity of those bookings. The tree
 * walkers below do the expansion and can also be called on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

namespace Belvinix.Core.Data.Access.Helpers
{
  /// <summary>
  /// Класс - помощник для работы с активностями.
  /// </summary>
  public class ActivityScheduleHelper
  {
    /// <summary>
    /// Есть ли на активность свободные ресурсы
    /// </summary>
    /// <param name="schedule"></param>
    /// <returns></returns>
    public static bool ContainsFreePlaces(ActivitySchedule schedule)
    {
      // Any() is true when the returned list holds at least one place.
      return GetFreePlacesForSchedule(schedule).Any();
    }

    /// <summary>
    /// Получить список свободных для переданной активности ресурсов (листовых)
    /// </summary>
    /// <param name="schedule"></param>
    /// <param name="db"></param>
    /// <returns></returns>
    public static IEnumerable<Place> GetFreePlacesForSchedule(ActivitySchedule schedule, DbManager db = null)
    {
      // Records whether the manager is created here, so the finally block disposes only its own
      // manager and leaves a caller's DbManager open.
      var shouldDispose = db == null;
      try
      {
        db = db ?? new DbManager();
        var allPlaces = StockDataAccess<Place, PlaceAccessor>.CreateInstance().GetAllPlaces(db, schedule.Id);
        var freePlaces = new List<Place>();

        foreach (var place in allPlaces)
        {
          // Only places with positive Quantity are kept, at every depth of the branch.
          var placesToProcess = GetAllPlacesFromRoot(place, place1 => place1.Quantity > 0);
          // Keeps bookings whose interval overlaps the schedule's. A booking from 10:00 to 12:00
          // overlaps 11:00–13:00 but not 12:00–14:00, because touching ends are excluded. The
          // query is not limited to this schedule's id, and each GroupJoin below enumerates it.
          var activityInfoList = db.GetTable<ActivityBookingInfo>()
            .Where(_ => _.ActivitySchedule.From < schedule.To && _.ActivitySchedule.To > schedule.From)
            .Where(_ => _.BookingStatus != Belvinix.Common.ActivityBookingInfoStatus.Canceled || _.BookingStatus == Belvinix.Common.ActivityBookingInfoStatus.NotConfirmed && _.PreBookedTill <= Sql.CurrentTimestamp);

          // This is a left join run in memory. Places with no matching booking come out with a
          // null info and are added as fully free.
          freePlaces.AddRange(placesToProcess.GroupJoin(activityInfoList, p => p.Id, info => info.Place.Id, (p, g) => new { p, g }).SelectMany(a => a.g.DefaultIfEmpty(), (a, info) => new { a.p, info }).Where(a => a.info == null).Select(a => a.p));

          // Places that have bookings are grouped by place id and kept while capacity remains.
          // With Quantity 4, bookings of 1 and 2 sum to 3 and the place is added; bookings of 2
          // and 2 sum to 4 and it is not.
          freePlaces.AddRange(placesToProcess.GroupJoin(activityInfoList, p => p.Id, info => info.Place.Id, (p, g) => new { p, g }).SelectMany(a => a.g.DefaultIfEmpty(), (a, info) => new { a.p, info })
                                             .Where(row => row.info != null)
                                             .Select(row => row.info)
                                             .GroupBy(info => info.Place.Id, info => info)
                                             .Select(infoGroup => infoGroup)
                                             .Select(inf => new { inf, somePlaceId = inf.First().Place.Id })
                                             .Select(a => new { a, somePlace = placesToProcess.First(_ => _.Id == a.somePlaceId) })
                                             .Where(a => a.somePlace.Quantity > a.a.inf.Sum(b => b.Quantity))
                                             .Select(a => a.somePlace));
        }
        return freePlaces;
      }
      finally
      {
        if (shouldDispose)
          db.Dispose();
      }
    }

    /// <summary>
    /// Рекурсивно обойти все подчиненные ресурсы и вернуть их
    /// </summary>
    /// <param name="place"></param>
    /// <returns></returns>
    public static List<Place> GetAllPlacesFromRoot(Place place)
    {
      // Walks depth-first in preorder: a root A with children B (which holds C) and D yields A, B,
      // C, D.
      var result = new List<Place> { place };
      foreach (var placeChild in place.Childs)
      {
        result.AddRange(GetAllPlacesFromRoot(placeChild));
      }
      return result;
    }

    /// <summary>
    /// Рекурсивно обойти все подчиненные ресурсы и вернуть их
    /// </summary>
    /// <returns></returns>
    public static List<Place> GetAllPlacesFromRoot(Place place, Func<Place, bool> predicate)
    {
      var result = new List<Place>();
      if (predicate(place))
        result.Add(place);
      // A child that fails the predicate is skipped together with its whole subtree. A root that
      // fails is left out, but its passing children are still walked.
      foreach (var placeChild in place.Childs)
      {
        if (predicate(placeChild))
          result.AddRange(GetAllPlacesFromRoot(placeChild, predicate));
      }
      return result;
    }
  }
}
