using System;

namespace AAASecurity.Exceptions
{
    /// <summary>
    /// Конфигурация безопасности повреждена или отсутствует.
    /// </summary>
    [Serializable]
    public class ConfigException : Exception
    {
        public ConfigException(string message)
            : base(message)
        {
        }
    }
}
