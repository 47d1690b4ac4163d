using System;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Ошибка операции контроллера, текст которой показывается оператору.
    /// </summary>
    public class ControllerException : Exception
    {
        public ControllerException(string message)
            : base(message)
        {
        }

        public ControllerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
