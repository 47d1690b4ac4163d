/*
 * Builds display text for the validity period of a timeable stock, either on its own or after a
 * right's name, and normalizes phone numbers for the RU region. Period text comes from resource
 * format strings filled with Start and End.
 */
using System.Linq;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Общие помощники для стоков
    /// </summary>
    public static class StockHelper
    {
        /// <summary>Описание срока действия билета или абонемента</summary>
        public static string GetTicketOrAbonementDesctiption(ITimeable timeable, bool withTime)
        {
            // Until the time pattern is applied the period is not shown, and only the
            // not-activated text is returned.
            if (!timeable.IsTimePatternApplied)
                return Properties.Resources.StockHelper_GetTicketOrAbonementDesctiption__NotActivated;

            // Both Start and End use the same format; withTime adds hours and minutes to the day,
            // month and year.
            var format = withTime ? "{0:dd.MM.yyyy HH:mm}" : "{0:dd.MM.yyyy}";
            return string.Format(Properties.Resources.StockHelper_GetTicketOrAbonementDesctiption_FromTime, string.Format(format, timeable.Start))
                + " " + string.Format(Properties.Resources.StockHelper_GetTicketOrAbonementDesctiption_ToTime, string.Format(format, timeable.End));
        }

        /// <summary>Имя права и срок его действия (если оно по времени)</summary>
        public static void GetTicketOrAbonementDesctiption(System.Text.StringBuilder sb, AccountStock right, bool withTime)
        {
            // Rights that are not ITimeable are written as the name alone; timeable ones get a
            // space and the period text from the overload above.
            sb.Append(right.Name);
            var timeable = right as ITimeable;
            if (timeable != null)
                sb.Append(' ').Append(GetTicketOrAbonementDesctiption(timeable, withTime));
        }

        /// <summary>
        /// Приводит телефон к виду +7XXXXXXXXXX (для региона RU); нераспознанный номер возвращается как есть
        /// </summary>
        public static string TryNormalizePhone(string phone, string region)
        {
            if (string.IsNullOrEmpty(phone))
                return phone;
            // Only digits are kept, so spaces, brackets, dashes and a leading plus are dropped
            // before the length checks.
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            if (region == "RU")
            {
                // Example: "8 (912) 345-67-89" gives digits "89123456789", which has length 11 and
                // starts with '8', so the result is "+79123456789". A 10-digit "9123456789" gets
                // the same result from the next check.
                if (digits.Length == 11 && (digits[0] == '8' || digits[0] == '7'))
                    return "+7" + digits.Substring(1);
                if (digits.Length == 10)
                    return "+7" + digits;
            }
            // Any other length or region returns the input exactly as given, not the digit-only
            // string.
            return phone;
        }
    }
}
