using System;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Callers should take the current time from here rather than the system clock, since it may be
    /// set manually.
    /// </summary>
    public interface ITimeService
    {
        /// <summary>
        /// Получение текущего времени
        /// В некоторых случаях это время может отличаться от системного,
        /// например, в случае если оно указано пользователем вручную.
        /// </summary>
        DateTime GetTime();
    }
}
