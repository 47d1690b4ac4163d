using System;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Диапазон, используемый для рассчета исключительной даты
    /// </summary>
    public struct DateRange
    {
        /// <summary>
        /// Активна-от
        /// </summary>
        public DateTime From;
        /// <summary>
        /// Активна-до
        /// </summary>
        public DateTime To;

        public double Duration
        {
            get
            {
                // Returns fractional minutes and is negative if To is before From.
                return (To - From).TotalMinutes;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} ({2} min)", From, To, Duration);
        }
    }
}
