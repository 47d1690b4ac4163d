using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Common;
using Belvinix.Core.Data.Model;
using Belvinix.Common.Misc.DataAccess.Base;


namespace Belvinix.Core.Data.Access
{
  /// <summary>
  /// Намерения бронирования мест.
  /// </summary>
  public abstract partial class ActivityBookingInfoAccessor : StockDataAccess<ActivityBookingInfo, ActivityBookingInfoAccessor>
  {
       /// <summary>
       /// Inserts with an identity key, then accepts changes so the new object counts as
       /// unmodified; always returns 1.
       /// </summary>
       public override Int32 Insert(DbManager db, ActivityBookingInfo newObj)
       {
           base.InsertIndentity(db, newObj);
           newObj.AcceptChanges();
           return 1;
       }
    /// <summary>
    /// Выбрать по ключу
    /// </summary>
    /// <param name="db"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public override ActivityBookingInfo SelectByKey(DbManager db, int id)
    {
      // An empty list gives null instead of throwing.
      List<ActivityBookingInfo> infos = SelectByKeys(db, id);
      if (infos.Count > 0)
      {
        return infos[0];
      }
      return null;
    }

    /// <summary>
    /// Выбрать по нескольким ключам
    /// </summary>
    /// <param name="ids"></param>
    public List<ActivityBookingInfo> SelectByKeys(params int[] ids)
    {
      return this.Exec(SelectByKeys, ids);
    }
    

    /// <summary>
    /// Выбрать по нескольким ключам
    /// </summary>
    /// <param name="db"></param>
    /// <param name="ids"></param>
    public List<ActivityBookingInfo> SelectByKeys(DbManager db, params int[] ids)
    {
      // Empty ids give an empty list; duplicate ids do not duplicate rows, since the filter is a
      // Contains over the table.
      var resultTable = db.GetTable<ActivityBookingInfo>().Where(_ => ids.Contains(_.Id));
      List<ActivityBookingInfo> items = resultTable.ToList<ActivityBookingInfo>();

      // Without this step the returned items would carry no linked schedule or place objects.
      Upload(db, items, resultTable);

      return items;
    }


    /// <summary>
    /// Loads schedules by the ids on the already-read items and places by re-running the query,
    /// then MapResultSets links both onto the items; schedules and places with no matching item are
    /// not attached to anything.
    /// </summary>
    private static void Upload(DbManager db, IEnumerable<ActivityBookingInfo> resultTable, IQueryable<ActivityBookingInfo> query)
    {
      //Запрос для получения связанных ActivityScheduleId
      List<ActivitySchedule> actSch =
        ActivityScheduleAccessor.CreateInstance().SelectByKeys(db, resultTable.Select(a => a.ActivitySchedule.Id).ToArray());

      //Запрос для получения связанных PlaceId
      List<Place> places = query.Select(_ => _.Place).ToList();

      RelationsHelper.MapResultSets(db.MappingSchema,
        typeof(ActivityBookingInfo), resultTable,
        typeof(ActivitySchedule), actSch,
        typeof(Place), places);
    }


    /// <summary>
    /// Выборка всех активностей для заданного расписания
    /// </summary>
    /// <param name="activityScheduleId"></param>
    /// <returns></returns>
    public List<ActivityBookingInfo> SelectForActivitySchedule(int activityScheduleId)
    {
      return this.Exec(SelectForActivitySchedule, activityScheduleId);
    }



    /// <summary>
    /// Выбрать все ActivityBookingInfo для указанного расписания активностей.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="activityScheduleId"></param>
    /// <returns></returns>
    public List<ActivityBookingInfo> SelectForActivitySchedule(DbManager db, int activityScheduleId)
    {
      // Returns rows only; the schedule and place are not linked here.
      return db.GetTable<ActivityBookingInfo>()
        .Where(_ => _.ActivitySchedule.Id == activityScheduleId).ToList();
    }



    /// <summary>
    /// Список намерений бронирования клиента
    /// </summary>
    /// <returns></returns>
    public Dictionary<BookingAccountStock, ActivityBookingInfo> SelectByClient(Int32 clientSaId)
    {
      return this.Exec(SelectByClient, clientSaId);
    }

    /// <summary>
    /// Список намерений бронирования клиента
    /// </summary>
    /// <param name="db"></param>
    /// <returns></returns>
    public Dictionary<BookingAccountStock, ActivityBookingInfo> SelectByClient(DbManager db, Int32 clientSaId)
    {
      var ActivityBookingInfos = db.GetTable<ActivityBookingInfo>();
      var bookingAccountStocks = db.GetTable<BookingAccountStock>();

      // ToDictionary throws if the same stock key comes up twice; each stock holds one request id,
      // so the join gives one pair per stock.
      var result = (from baStock in bookingAccountStocks
                    join abInfo in ActivityBookingInfos on baStock.ActivityBookingInfo.Id equals
                      abInfo.Id
                    where baStock.Owner.Id == clientSaId
                    select new { baStock, abInfo }).Select(a => new { a.baStock, a.abInfo }).
                    ToDictionary(a => a.baStock, a => a.abInfo);

      return result;
    }
  /// <summary>
    /// удаляет сразу все предварительные бронирования
    /// </summary>
    /// <param name="info"></param>
    /// <returns></returns>
    public int DeletePreBooked(ActivityBookingInfo info)
    {
      return this.Exec(DeletePreBooked, info);
    }
    /// <summary>
    /// удаляет сразу все предварительные бронирования
    /// </summary>
    /// <returns></returns>
    public int DeletePreBooked()
    {
      return this.Exec(DeletePreBooked);
    }

    /// <summary>
    /// Выбрать по месту на мероприятии для клиента
    /// </summary>
    /// <param name="placeReserveId"></param>
    /// <returns></returns>
    public List<ActivityBookingInfo> SelectForPlaceReserve(int placeReserveId)
    {
      return this.Exec(SelectForPlaceReserve, placeReserveId);
    }



    /// <summary>
    /// Выбрать по месту на мероприятии для клиента
    /// </summary>
    /// <param name="db"></param>
    /// <param name="placeReserveId"></param>
    /// <returns></returns>
    public List<ActivityBookingInfo> SelectForPlaceReserve(DbManager db, int placeReserveId)
    {
      //Establish relations to other tables for PlaceReserve
      var resultTable = db.GetTable<ActivityBookingInfo>().Where(_ => _.PlaceReserve.Id == placeReserveId);
      List<ActivityBookingInfo> infos = resultTable.ToList();

      // Links schedules and places onto the list, as SelectByKeys does.
      Upload(db, infos, resultTable);

      return infos;
    }



    /// <summary>
    /// Выбрать по месту на мероприятии для клиента
    /// </summary>
    /// <param name="db"></param>
    /// <param name="placeReserveId"></param>
    /// <returns></returns>
    public List<ActivityBookingInfo> SelectForPlaceReserveFast(DbManager db, int placeReserveId)
    {
      var query = db.GetTable<ActivityBookingInfo>().Where(_ => _.PlaceReserve.Id == placeReserveId);
      Func<ActivityBookingInfo, Place, ActivityBookingInfo> bind = (aa, pp) =>
      {
        aa.Place = pp;
        return aa;
      };
      // The inner join leaves out any request whose place has no matching row; unlike
      // SelectForPlaceReserve, the schedule is not linked, and the query takes one round trip.
      return query.Join(db.GetTable<Place>(), abi => abi.Place.Id, place => place.Id, (abi, place) => bind(abi, place)).ToList();
    }



    public int DeleteUnusedByReserve(PlaceReserve placeReserve)
    {
      return this.Exec(DeleteUnusedByReserve, placeReserve);
    }


    public int DeleteUnusedByReserve(DbManager db, PlaceReserve placeReserve)
    {
      // The delete in the database and the removal from the in-memory list use the same Pending
      // filter, so the reserve's collection keeps matching the table; AcceptChanges then stops the
      // removed items being treated as pending deletions.
      int result = db.GetTable<ActivityBookingInfo>().
        Where(_ => _.BookingStatus == ActivityBookingInfoStatus.Pending && _.PlaceReserve.Id == placeReserve.Id).Delete();

      placeReserve.ActivityBookingInfos.RemoveAll(a => a.BookingStatus == ActivityBookingInfoStatus.Pending);
      placeReserve.ActivityBookingInfos.AcceptChanges();

      return result;
    }

    /// <summary>
    /// Установить статус брони
    /// </summary>
    public int SetStatus(ActivityBookingInfo activityBookingInfo, ActivityBookingInfoStatus status)
    {
      return this.Exec(SetStatus, activityBookingInfo, status);
    }

    /// <summary>
    /// Установить статус брони
    /// </summary>
    public int SetStatus(DbManager db, ActivityBookingInfo activityBookingInfo, ActivityBookingInfoStatus status)
    {
      // The in-memory status is set before the update; if the update throws, the old value is
      // restored, and in every case the member is then marked accepted, so the object is never
      // left with a pending change on BookingStatus.
      try
      {
          activityBookingInfo.BookingStatus = status;
          return db.GetTable<ActivityBookingInfo>()
            .Where(_ => _.Id == activityBookingInfo.Id).Set(
            _ => _.BookingStatus, status).Update();
      }
      catch
      {
        // Restores the value held before the assignment above, so a failed update does not leave
        // the entity showing a status the database lacks.
        activityBookingInfo.RejectMemberChanges("BookingStatus");
        throw;
      }
      finally
      {
        activityBookingInfo.AcceptMemberChanges("BookingStatus");
      }
    }


  }

}
