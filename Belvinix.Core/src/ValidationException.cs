using System;

namespace Belvinix.Core
{
    /// <summary>
    /// Данные операции не прошли проверку.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Не задано обязательное значение.
    /// </summary>
    public class ValidationNullPropException : ValidationException
    {
        public ValidationNullPropException(string propName)
            : base(string.Format("Не задано значение: {0}", propName))
        {
        }
    }
}
