/*
 * Signals a failed license check, carrying only the message given to its constructor.
 */
using System;

namespace ALVITIA.License.Core
{
    /// <summary>
    /// Ошибка проверки лицензии
    /// </summary>
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
