/*
 * Gives the database server's current time without querying the server on every call. It stores
 * the difference between server and local clock and adds it to the local time, querying again when
 * at least CachePeriod (10) minutes have passed since the last refresh or when the local clock has
 * moved backwards. The static constructor backdates LastCacheTime so the first read always
 * queries, and it ignores an unreachable database at startup.
 */
using System;
using BLToolkit.Data.Linq;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Сервис дающий текущую дату/время сервера БД
    /// </summary>
    public class DbTimeService : ITimeService
    {
        static DbTimeService()
        {
            LastCacheTime = DateTime.Now.AddMinutes(-CachePeriod);
            try
            {
                GetOnlineTime();
            }
            catch (Exception)
            {
            }
        }


        #region ITimeService Members

        public virtual DateTime GetTime()
        {
            return CurrentDbTime;
        }

        #endregion

        public static DateTime GetOnlineTime()
        {
            IDataContext db = new DataContext();
            return db.Select(() => Sql.CurrentTimestamp);
        }

        private const int CachePeriod = 10;
        private static DateTime LastCacheTime ;
        private static TimeSpan? ServerDelta;
        private static readonly object SyncRoot = new object();

        public static DateTime CurrentDbTime
        {
            get
            {
                lock (SyncRoot)
                {
                DateTime currentDate = DateTime.Now;
                //Повторное соединение чтоб получить текущее время
                if ((currentDate - LastCacheTime).TotalMinutes >= CachePeriod || currentDate < LastCacheTime)
                {
                    ServerDelta = null;
                    LastCacheTime = currentDate;
                }
                //первый запуск или скоращения текущего времени?
                if (ServerDelta == null)
                {
                    DateTime serverTime = GetOnlineTime();
                    // Example: local 12:00:00 and server 12:02:30 give a delta of 2:30; at local
                    // 12:05:00 the result is 12:07:30 without a query, and at 12:10:00 the server
                    // is queried again.
                    ServerDelta = serverTime - currentDate;
                    return serverTime;
                }
                return currentDate + ServerDelta.Value;
                }
            }
        }
    }
}
