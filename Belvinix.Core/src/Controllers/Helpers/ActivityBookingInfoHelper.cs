using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Controllers.Helpers
{
  using Belvinix.Common.Misc.Extensions.System;
  using Belvinix.Core.Data.Access;
  using Belvinix.Core.Data.Access.Base;
  using Belvinix.Core.Data.Access.Helpers;
  using Belvinix.Core.Data.Model.Accounting;
  using Belvinix.Core.Data.Model.Base;
  using Belvinix.Core.Data.Model.MoneyStocks;
  using Belvinix.Core.Data.Model.PlaceBooking;
  using Belvinix.Core.Data.Model.Tariffs;
  using Belvinix.Core.Tarifficators;

  using Common.Misc;
  using Properties;

  /// <summary>
  /// Хелпер для информации о бронировании мест
  /// </summary>
  public static class ActivityBookingInfoHelper
  {
    /// <summary>
    /// Рассчитать стоимость бронирования
    /// </summary>
    /// <param name="goodCategory">Вид услуги</param>
    /// <param name="client">Клиент</param>
    /// <param name="operationTime">Время операции</param>
    /// <param name="payMean">Способ оплаты</param>
    /// <param name="dateFrom">Начало</param>
    /// <param name="dateTo">Конец</param>
    /// <param name="placetypeId">Тип места бронирования</param>
    /// <param name="throwPriceManagerException">бросать исключение, если определить цену не удалось</param>
    /// <param name="pc">Контекст цены для валюты бронирования</param>
    /// <param name="ps">Стек цены для валюты бронирования</param>
    /// <param name="pc2">Контекст цены для валюты клиента</param>
    /// <param name="ps2">Стек цены для валюты клиента</param>
    public static void CalcBookingCost(Category goodCategory, SuperAccount client, DateTime operationTime, PayMean payMean, DateTime dateFrom, DateTime dateTo, int? placetypeId, bool throwPriceManagerException, out PriceContext pc, out PriceStack ps, out PriceContext pc2, out PriceStack ps2)
    {
      // A missing service is reported as a terminating error rather than a null argument
      // exception.
      if (goodCategory == null)
        throw new TerminateException("Не задана услуга", false);

      // When the tariff forbids booking and no exception is wanted, all four outputs are set to
      // null so callers can check for that.
      if (!IsTariffAllowBooking(goodCategory, payMean, throwPriceManagerException))
      {
        ps2 = ps = null;
        pc2 = pc = null;
        return;
      }

      // в валюте
      TimeTariffActivity.Calculate(client, goodCategory, payMean, dateFrom, dateTo, TimeSpan.Zero, out pc, out ps, operationTime, null, true, null, placetypeId);
      PriceValidatorActivity.Validate(ps.Amount);

      // в рублях
      var currency = payMean as Currency;
      // A second price in the base currency is computed only for a pay mean that is not a
      // currency; for a currency both second outputs are null.
      if (currency == null)
      {
        var rubleCurrency = SkiObjectsHelper.Currency;
        // Here the pay mean takes the place of the service category and the ruble currency is the
        // payment side.
        TimeTariffActivity.Calculate(client, payMean, rubleCurrency, dateFrom, dateTo, TimeSpan.Zero, out pc2,
                                     out ps2, operationTime, null, throwPriceManagerException, null, placetypeId);
        PriceValidatorActivity.Validate(ps2.Amount);
      }
      else
      {
        ps2 = null;
        pc2 = null;
      }
    }

    private static bool IsTariffAllowBooking(Category goodCategory, PayMean payMean, bool throwPriceManagerException)
    {
        // Without a tariff for this pair, booking counts as allowed; only an explicit Denied
        // forbids it.
        var tariff = DataAccessor<BaseTariff, BaseTariffAccessor>.CreateInstance().Select(goodCategory, payMean);
        if (tariff != null && tariff.PayByBooking == BookingPayMethod.Denied)
        {
            if (throwPriceManagerException)
                throw new PriceManagerException(String.Format(Resources.ActivityBookingInfoHelper_CalcBookingCost_BookingDenied, goodCategory.Name, payMean.Name));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Получает информационные записи о бронировании мест для активности на заданное расписание
    /// </summary>
    /// <param name="activityScheduleId">Идентификатор активности</param>
    /// <param name="forNow">Получить только активные записи</param>
    /// <param name="dbMan">Менеджер БД</param>
    /// <returns>Информационные записи о бронировании мест для активности на заданное расписание</returns>
    public static IEnumerable<ActivityBookingInfo> GetActivityBookingInfos4Schedule(int activityScheduleId, bool forNow, DbManager dbMan = null)
    {
      bool isDispose;
      // A manager created here is disposed below; one passed in by the caller is left open.
      var db = DbHelper.GetDbManager(dbMan, out isDispose);
      DateTime? date = null;
      // With forNow false the date stays null, which the accessor receives in place of the current
      // time.
      if (forNow)
        date = DateTimeExtensions.Now;
      var activityBookingInfos = ActivityScheduleAccessor.GetActivityBookingInfos(db, date, activityScheduleId);
      // The list is materialized before disposal so the query does not run on a closed manager.
      var result = activityBookingInfos.Select(bi => ActivityBookingInfo.CreateInstance(bi, bi.ActivitySchedule, bi.Place)).ToList();
      if (isDispose)
        db.Dispose();
      return result;
    }
    /// <summary>
    /// Получить способы оплаты для бронирования
    /// </summary>
    /// <param name="goodId">Идентификатор услуги</param>
    /// <param name="cashDeskCategories">Валюты из Категорий расчета</param>
    /// <returns>Способы оплаты бронирования</returns>
    public static List<PayMean> GetAvailablePayMeansForBooking(int goodId, HashSet<int> cashDeskCategories)
    {
      // Distinct ids are kept as dictionary keys for quick lookup; Distinct is required because
      // ToDictionary throws on duplicate keys.
      var ids = (from _ in new DataContext().GetTable<BaseTariff>()
                 where _.Good.Id == goodId
                         && (_.PayRight.StockType == StockType.RefundPayMean || _.PayRight.StockType == StockType.PayMean)
                         && _.PayByBooking != BookingPayMethod.Denied
                 select _.PayRight.Id).Distinct().ToDictionary(a => a);
      // A category must both have a non-denied booking tariff and be in the cash-desk set, and
      // only PayMean instances are returned.
      var allowedPayMeans = DataAccessor<Category, CategoryAccessor>.CreateInstance().SelectAll().Where(a => ids.ContainsKey(a.Id) && cashDeskCategories.Contains(a.Id)).OfType<PayMean>().ToList();
      return allowedPayMeans;
    }
  }
}
