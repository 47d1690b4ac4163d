using System;

namespace Belvinix.Core.Data.Model.Bookings
{
    /// <summary>
    /// Период
    /// </summary>
    public interface ISpan
    {
        /// <summary>
        /// Начало периода
        /// </summary>
        DateTime From { get; set; }
        /// <summary>
        /// Окончание периода
        /// </summary>
        DateTime? To { get; set; }
    }
}
