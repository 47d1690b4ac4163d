/*
 * Signals an invalid card operation as a TerminateException and supplies a fixed Russian display
 * text whenever the caller gives none.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class CardOperationIsNotValidException : TerminateException
    {
        const string DefaultMessage = "Неверная операция скартой";
        /// <summary>
        /// Leaves the technical message empty but keeps the default display text.
        /// </summary>
        public CardOperationIsNotValidException() : this("", DefaultMessage) { }

        /// <summary>
        /// The argument becomes only the technical message, while the display text stays the fixed
        /// default.
        /// </summary>
        public CardOperationIsNotValidException(string message) : base(message, DefaultMessage) { }

        public CardOperationIsNotValidException(string message, string displayMessage) : base(message, displayMessage) { }

        protected CardOperationIsNotValidException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
