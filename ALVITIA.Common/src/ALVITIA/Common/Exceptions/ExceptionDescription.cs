using System;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Описание исключения для отчёта: источник, само исключение и обстоятельства
    /// </summary>
    public class ExceptionDescription
    {
        public ExceptionDescription(object source, Exception exception, bool isTerminating, bool isThreadException)
        {
            Source = source;
            Exception = exception;
            IsTerminating = isTerminating;
            IsThreadException = isThreadException;
        }

        public object Source { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Исключение завершает приложение
        /// </summary>
        public bool IsTerminating { get; private set; }

        /// <summary>
        /// Исключение пришло из потока, а не из вызова
        /// </summary>
        public bool IsThreadException { get; private set; }
    }
}
