/*
 * Choices for which time a timing schedule uses, each with a display caption.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc
{
    public enum TimingScheduleTime
    {
        /// <summary>
        /// Values are implicit, from 0 for FromStart to 6 for PriceReason, so reordering members
        /// changes them.
        /// </summary>
        [Caption("По времени начала")]
        FromStart,
        [Caption("По времени окончания")]
        FromStop,
        [Caption("Суммировать")]
        Sum,
        [Caption("По текущему времени")]
        Now,
        [Caption("По времени смены")]
        CurrentShiftPlace,
        [Caption("Вручную")]
        Manual,
        [Caption("По основанию цены")]
        PriceReason
    }
}
