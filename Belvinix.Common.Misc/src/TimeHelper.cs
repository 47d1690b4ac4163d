/*
 * Compares the local clock with a server time source and, on request, sets the Windows system
 * clock to match it. CheckTime reads server time and local time and accepts a difference of up to
 * one minute either way. On a larger gap it either reports the difference or calls
 * SystemTime.SetTime, which converts the time to UTC and passes it to the Win32 SetSystemTime. A
 * service that just returns local time is also provided.
 */
using System;
using System.Runtime.InteropServices;

using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Хелпер для работы со временем системы.
    /// </summary>
    public static class TimeHelper
    {
        /// <summary>
        /// Each ServerTime read calls GetTime again; nothing is cached.
        /// </summary>
        private static readonly DbTimeService _serverTime = new DbTimeService();

        /// <summary>
        /// Возвращает время на сервере.
        /// </summary>
        public static DateTime ServerTime
        {
            get { return _serverTime.GetTime(); }
        }

        /// <summary>
        /// Проверяет и выставляет время системы см. TimeHelper.ServerTime.
        /// </summary>
        /// <param name="msg"></param>
        public static bool CheckTime(bool trySync, out string msg)
        {
            msg = String.Empty;
            var result = false;

            try
            {
                var local = DateTimeExtensions.LocalNow;
                // A positive delta means the server is ahead: server 12:03 and local 12:01 give +2
                // minutes, which is outside the band, while exactly ±1 minute is accepted.
                var delta = ServerTime - local;
                if ((delta.TotalMinutes > 1) || (delta.TotalMinutes < -1))
                {
                    // ServerTime is read again for this message and once more for the sync, so the
                    // three readings can differ slightly.
                    msg = String.Format(CommonResources.TimeHelper_CheckTime_DeltaFormat,
                        ServerTime,
                        local
                    );

                    if (!trySync)
                    {
                        return false;
                    }

                    // установка выставляет системное время, системное время в UTC
                    SystemTime.SetTime(ServerTime);
                    // result becomes true only after SetTime returns; a throwing SetTime leaves it
                    // false and appends the error text.
                    result = true;
                }
                else
                {
                    result = true;
                }
            }
            catch (BLToolkit.Data.DataException ex)
            {
                // msg may already hold the delta text, so error text is appended to it.
                msg += CommonResources.TimeHelper_CheckTime_WriteError1 + ex.Message;
            }
            catch (Exception ex)
            {
                msg += CommonResources.TimeHelper_CheckTime_WriteError2 + ex.Message;
            }

            return result;
        }

        public static bool CheckTime(bool trySync)
        {
            string temp;
            // Overload that discards the message.
            return CheckTime(trySync, out temp);
        }

        /// <summary>
        /// Системное время.
        /// </summary>
        public static class SystemTime
        {
            /// <summary>
            /// Получить системное время.
            /// </summary>
            public static DateTime GetTime()
            {
                return DateTimeExtensions.LocalNow;
            }

            /// <summary>
            /// Установить системное время.
            /// </summary>
            /// <param name="dateTime"></param>
            public static void SetTime(DateTime dateTime)
            {
                var stime = new SYSTEMTIME();
                // SetSystemTime expects UTC; ToUniversalTime treats a DateTime of unspecified kind
                // as local time.
                var utcTime = dateTime.ToUniversalTime();

                stime.wYear = (ushort) utcTime.Year;
                stime.wMonth = (ushort) utcTime.Month;
                stime.wDay = (ushort) utcTime.Day;
                // DayOfWeek numbers Sunday as 0, the same as the Win32 field.
                stime.wDayOfWeek = (ushort) utcTime.DayOfWeek;

                stime.wHour = (ushort) utcTime.Hour;
                stime.wMinute = (ushort) utcTime.Minute;
                stime.wSecond = (ushort) utcTime.Second;
                stime.wMilliseconds = (ushort) utcTime.Millisecond;

                // A zero return means failure, for example when the process may not change the
                // system time; the Win32 error code is available because SetLastError is enabled.
                if (SetSystemTime(ref stime) == 0)
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            [DllImport("Kernel32.dll", EntryPoint = "GetSystemTime")]
            private static extern void GetSystemTime(ref SYSTEMTIME lpSystemTime);

            [DllImport("Kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
            private static extern uint SetSystemTime(ref SYSTEMTIME lpSystemTime);

            /// <summary>
            /// The field order must match the Win32 SYSTEMTIME layout, in which wDayOfWeek comes
            /// before wDay.
            /// </summary>
            private struct SYSTEMTIME
            {
                public ushort wYear;
                public ushort wMonth;
                public ushort wDayOfWeek;
                public ushort wDay;
                public ushort wHour;
                public ushort wMinute;
                public ushort wSecond;
                public ushort wMilliseconds;
            }
        }
    }

    /// <summary>
    /// Фейковый класс сервиса.
    /// Возвращает локальное время.
    /// </summary>
    public class LocalTimeService : ITimeService
    {
        public DateTime GetTime()
        {
            return DateTimeExtensions.LocalNow;
        }
    }
}
