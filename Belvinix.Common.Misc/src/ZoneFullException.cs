/*
 * Signals a full zone as a TerminateException; every shorter constructor chains to the
 * inner-exception form with continueNext true, filling in the fixed Russian text where a message
 * or display text is missing.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable()]
    public class ZoneFullException : TerminateException
    {
        const string RegularMessage = "Зона заполнена";
        const bool DefaultContinueNext = true;
        public ZoneFullException(bool continueNext, string message, string displayMessage, Exception inner):base(message, displayMessage, continueNext, inner)
        {
        }

        public ZoneFullException(string message, string displayMessage, Exception inner):this(true, message, displayMessage, inner)
        {
        }

        /// <summary>
        /// Uses the fixed text as both the message and the display text, with no inner exception.
        /// </summary>
        public ZoneFullException():this(RegularMessage, RegularMessage, null)
        {
        }

        /// <summary>
        /// The argument becomes only the technical message; the display text stays the fixed text
        /// and no inner exception is set.
        /// </summary>
        public ZoneFullException(string message):this(message, RegularMessage, null)
        {
        }

        public ZoneFullException(string message, string displayMessage):this(message, displayMessage, null)
        {
        }

        protected ZoneFullException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
