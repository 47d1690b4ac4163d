using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

namespace Belvinix.Core.Controllers.Helpers
{
  using Core.Data.Model.PlaceBooking;

  /// <summary>
  /// Хелпер для базы данных
  /// </summary>
  public static class DbHelper
  {
    internal static DbManager GetDbManager(DbManager dbMan, out bool isDispose)
    {
      // The flag tells the caller whether it owns the returned manager and must dispose it.
      isDispose = dbMan == null;
      return dbMan ?? new DbManager();
    }

    /// <summary>
    /// Временная замена блокиовки таблицы с данными Activity_Schedule.
    /// Используется для блокировки записи при операциях с местами бронирования.
    /// </summary>
    /// <param name="db">Менеджер БД</param>
    /// <param name="ids">Идентификаторы расписаний активностей</param>
    /// <returns>Количество обновлённых записей</returns>
    public static int TableActivityScheduleLock(DbManager db, IEnumerable<int> ids)
    {
        // Assigning From to itself changes no data but makes the UPDATE take row locks on the
        // listed schedules inside the caller's transaction.
        var set = db.GetTable<ActivitySchedule>().Where(_ => ids.Contains(_.Id)).Set(e => e.From, e => e.From);
        int result = set.Update();
        // No updated rows means none of the schedules exist, so the operation is aborted with an
        // exception.
        if (result == 0)
            throw new System.Exception();

        return result;
    }
  }
}
