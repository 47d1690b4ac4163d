using System;
using System.Linq;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Проверки срока действия стоков со временем действия (абонементы, билеты, страховки)
    /// </summary>
    public static class ITimableExtensions
    {
        /// <summary>Срок действия не закончился к моменту when (не активированный сток не закончился)</summary>
        public static bool IsNotEnded(this ITimeable timeable, DateTime when)
        {
            return !timeable.IsTimePatternApplied || when <= timeable.End;
        }

        public static bool IsValidForDate(this ITimeable timeable, DateTime when)
        {
            string message;
            return IsValidForDate(timeable, null, when, 0, out message);
        }

        /// <summary>
        /// Действует ли сток в момент when (с допуском allowedBeforeOrAfter минут): срок применён, момент в сроке
        /// и не в заморозке
        /// </summary>
        public static bool IsValidForDate(this ITimeable timeable, DayType day, DateTime when, int allowedBeforeOrAfter, out string message)
        {
            message = null;
            if (!timeable.IsTimePatternApplied)
            {
                message = Properties.Resources.ITimableExtensions_TimePatternIsNotApplied;
                return false;
            }

            if (when < timeable.Start.AddMinutes(-allowedBeforeOrAfter) || when > timeable.End.AddMinutes(allowedBeforeOrAfter))
            {
                message = string.Format(Properties.Resources.ITimableExtensions_WrongTime, timeable.Start, timeable.End);
                return false;
            }

            var hold = timeable.Holds == null ? null : timeable.Holds.FirstOrDefault(h => h.Contains(when));
            if (hold != null)
            {
                message = string.Format(Properties.Resources.ITimableExtensions_IsValidForDate_HoldFormat, hold.From, hold.To);
                return false;
            }

            return true;
        }
    }
}
