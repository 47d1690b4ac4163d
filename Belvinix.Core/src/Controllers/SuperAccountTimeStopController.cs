/*
 * Records and closes time-bounded stops on a super account. From inserts an open stop. To finds
 * the earliest open stop that matches the account, scope, target type and optional category, and
 * sets its end. Remove deletes a stop. From and To both cut the given time with the same Truncate
 * step, so a stop's start and end are stored at one precision. To needs a matching earlier From,
 * because when no open stop matches, the lookup throws and nothing is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Контроллер временных запретов
    /// </summary>
    public static class SuperAccountTimeStopController
    {
        /// <summary>
        /// Запретить вход
        /// </summary>
        /// <param name="time">Поставить запрет начиная с </param>
        /// <param name="superAccountId">Суперсчет</param>
        /// <param name="scope">Что запрещаем</param>
        /// <param name="readerId">С какой точки запрет наложен (id считывающего устройства)</param>
        public static SuperAccountTimeStop From(DateTime time, int superAccountId, BookingScope scope, StockName targetType, int? categoryId, int? readerId)
        {
            // уберем миллисекунды, так легче воспринимать.
            time = time.Truncate(10000000);
            // The new stop has no To value, which keeps it open and findable by GetOpen until To
            // is called.
            SuperAccountTimeStop su = new SuperAccountTimeStop
            {
                SuperAccountId = superAccountId,
                From = time,
                Scope = scope,
                TargetType = targetType,
                CategoryId = categoryId,
                FromReaderId = readerId
            };
            // InsertWithIdentity returns the generated key, which is stored back so the caller
            // gets an entity that can later be passed to Remove.
            su.SuperAccountTimeStopId = Convert.ToInt32(new DataContext().InsertWithIdentity(su));
            return su;
        }

        /// <summary>
        /// Разрешить сейчас однажды запрещенное
        /// </summary>
        /// <param name="time">Разрешить отсюда</param>
        /// <param name="superAccountId">Суперсчет</param>
        /// <param name="scope">Что запрещаем</param>
        /// <param name="readerId">С какой точки запрет наложен (id считывающего устройства)</param> 
        public static SuperAccountTimeStop To(DateTime time, int superAccountId, BookingScope scope, StockName targetType, int? categoryId, int? readerId)
        {
            // 10,000,000 ticks is one second; this is the same step used in From.
            time = time.Truncate(10000000);
            using (DbManager db = new DbManager())
            {
                // GetOpen throws when no open stop matches, so the update below always has an
                // entry to target.
                SuperAccountTimeStop entry = GetOpen(db, superAccountId, scope, targetType, categoryId);
                // Only the To and ToReaderId columns are written, selected by key; the other
                // columns of the row keep their stored values.
                db.GetTable<SuperAccountTimeStop>()
                      .Where(_ => _.SuperAccountTimeStopId == entry.SuperAccountTimeStopId)
                      .Set(_ => _.To, time)
                      .Set(_ => _.ToReaderId, readerId)
                      .Update();
                // The returned object is set in memory to match the row instead of being read
                // again.
                entry.To = time;
                entry.ToReaderId = readerId;
                return entry;
            }
        }

        /// <summary>
        /// Получить открытый временной запрет
        /// </summary>
        public static SuperAccountTimeStop GetOpen(int superAccountId, BookingScope scope, StockName targetType, int? categoryId)
        {
            using (DbManager db = new DbManager())
                return GetOpen(db, superAccountId, scope, targetType, categoryId);
        }

        private static SuperAccountTimeStop GetOpen(DbManager db, int superAccountId, BookingScope scope, StockName targetType, int? categoryId)
        {
            // A stop is open while To is null; scope and target type must match exactly.
            IQueryable<SuperAccountTimeStop> query = db.GetTable<SuperAccountTimeStop>().Where(
                    _ =>
                        _.SuperAccountId == superAccountId &&
                        _.To == null &&
                        _.To == null &&
                        _.Scope == scope &&
                        _.TargetType == targetType
                );
            // With no category given, stops of every category match, and the earliest of them is
            // picked.
            if (categoryId.HasValue)
                query = query.Where(_ => _.CategoryId == categoryId);

            // Ordering by From closes the oldest open stop first when several are open; for
            // example, stops opened at 10:00 and 10:05 are closed in that order by two To calls.
            SuperAccountTimeStop entry = query.OrderBy(_ => _.From).FirstOrDefault();
            if (entry == null)
                throw new TerminateException(string.Format(Resources.SuperAccountTimeStopController_NotFound, superAccountId, scope, targetType, categoryId), MessageHelper.NoTimeStopBegin(), false);
            return entry;
        }


        public static List<SuperAccountTimeStop> GetAll(int superAccountId, DateTime from, DateTime to, StockName targetType, int? categoryId)
        {
            // The period and category filter go to the booking accessor as given.
            return DataAccessor<Booking, BookingAccessor>.CreateInstance().GetSpans(superAccountId, from, to, targetType, categoryId);
        }

        /// <summary>
        /// Удалить запись об запрете
        /// </summary>
        /// <param name="entry">Запись об запрете</param>
        public static void Remove(SuperAccountTimeStop entry)
        {
            new DataContext().Delete(entry);
        }
    }
}
