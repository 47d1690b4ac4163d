/*
 * Checks whether a stored booking fits a requested activity, place and category, builds new
 * booking stocks, and picks the message and indicator to show for a booking. AssertStockMatching
 * follows the booking's info, schedule and activity node, loads the requested activity by id, and
 * runs its checks in a fixed order, returning the message of the first one that fails. For places
 * and activities it accepts the exact id or any leaf below the booked node. For the category it
 * needs an exact id.
 */
using System;
using System.Linq;
using Belvinix.Core.Controllers.TransactionStuff;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Helpers;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Controllers.Helpers
{
  /// <summary>
  /// Основные операции над бронированием
  /// </summary>
  public static class BookingTransferHelper
  {
    /// <summary>
    /// Проверить соответствие активности и места
    /// </summary>
    /// <param name="bookingStock">Информация о бронировании</param>
    /// <param name="activityId">Идентификатор активности</param>
    /// <param name="placeId">Идентификатор места</param>
    /// <param name="categoryId">Идентификатор категории</param>
    /// <param name="message">Выходное сообщение о несоответствии</param>
    /// <returns>Если true, то соответствии активности и места совпадает</returns>
    public static bool AssertStockMatching(BookingAccountStock bookingStock, int activityId, int placeId, int categoryId, out string message)
    {
      // These lines read through bookingStock, its info, schedule and activity one after another,
      // so a null at any step throws before any check runs.
      var bookingInfo = bookingStock.ActivityBookingInfo;
      var schedule = bookingInfo.ActivitySchedule;
      var activityNode = schedule.Activity;
      var category = activityNode.Good;
      var activity = StockDataAccess<Activity, ActivityAccessor>.CreateInstance().SelectByKey(activityId);
      // These are the leaf ids under the booked activity node; the requested activity must be one
      // of them (checked below).
      var activityLeafIds = new SqlQueryEx().SelectLeafByNode<Activity>(activityNode.Id).Select(a => a.Id);
      if (activity == null)
      {
        message = MessageHelper.NoActivity();
        return false;
      }
      if (category == null)
      {
        message = MessageHelper.NoGoodForActivity(activity.Name);
        return false;
      }
      var place = bookingInfo.Place;
      // The place check runs before the activity-tree and category checks, so a wrong place is
      // reported even if the activity is also wrong.
      var isPlaceMatch = IsPlaceMatch(placeId, place);
      if (!isPlaceMatch)
      {
        message = MessageHelper.WrongForActivity(activity.Name, place.Name);
        return false;
      }
      if (!activityLeafIds.Contains(activityId))
      {
        message = MessageHelper.BookingWrongActivity(activity.Name, activityNode.Name);
        return false;
      }
      // The category gets no leaf expansion: categoryId must equal the good's own Id.
      if (!AssertStockId(category, categoryId))
      {
        message = MessageHelper.BookingWrongGood(activity.Name, category.Name);
        return false;
      }
      // On success the message is empty rather than null.
      message = string.Empty;
      return true;
    }

    /// <summary>
    /// Example: the reserved place has Id 10 with leaves 11 and 12. For placeId 12 the exact match
    /// fails, the leaf query returns 11 and 12, and the result is true.
    /// </summary>
    private static bool IsPlaceMatch(int placeId, Place reservedPlace)
    {
      var result = AssertStockId(reservedPlace, placeId);
      if (!result)
      {
        var placeLeafIds = new SqlQueryEx().SelectLeafByNode<Place>(reservedPlace.Id).Select(a => a.Id);
        return placeLeafIds.Contains(placeId);
      }
      return result;
    }

    private static bool AssertStockId(Stock stock, int id)
    {
      return stock != null && id == stock.Id;
    }

    /// <summary>
    /// The new stock is marked active and tied to its owner, booking info and parent category
    /// stock.
    /// </summary>
    internal static BookingAccountStock CreateBookingAccountStock(SuperAccount stockOwner, ActivityBookingInfo bookingInfo, AccountStock parentStockForCategory)
    {
        var result = Stock.CreateInstance<BookingAccountStock>();
        result.Parent = parentStockForCategory;
        result.Owner = stockOwner;
        result.ActivityBookingInfo = bookingInfo;
        result.IsActive = true;
        return result;
    }

    public static void GetDisplayMessage(BookingAccountStock facilityBooking, bool isCanPay, decimal amountToPay, ActivitySchedule schedule, Place place, IIndicate iindicate, out string displayMessage, out Indicate indication)
    {
      Contract.Requires<ArgumentNullException>(facilityBooking != null, "facilityBooking");
      Contract.Requires<ArgumentNullException>(schedule != null, "schedule");
      Contract.Requires<ArgumentNullException>(place != null, "place");
      Contract.Requires<ArgumentNullException>(iindicate != null, "iindicate");

      var superAccount = facilityBooking.Owner;
      indication = iindicate.Indicator;
      // The pay message needs isCanPay and an amount of zero or more, so a zero amount still gives
      // the pay message.
      displayMessage = isCanPay && amountToPay >= decimal.Zero ? MessageHelper.BookingPay(schedule, place) : MessageHelper.NoBooking();
      // The client category's indicator replaces the service point's only when the point has none
      // and the category has one, compared by AccessCode.
      if (indication.AccessCode == Indicate.NoIndicate.AccessCode && superAccount.ClientCategory.Indicator.AccessCode != Indicate.NoIndicate.AccessCode)
        indication = superAccount.ClientCategory.Indicator;
    }
  }
}
