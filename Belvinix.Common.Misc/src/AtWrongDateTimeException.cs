/*
 * Signals an operation at a wrong date or time as a TerminateException, adding no state of its
 * own.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class AtWrongDateTimeException : TerminateException
    {
        public AtWrongDateTimeException(bool continueNext) : base(continueNext) { }
        /// <summary>
        /// Defaults continueNext to true by chaining to the bool overload rather than to the
        /// message overloads.
        /// </summary>
        public AtWrongDateTimeException() : this(true) { }

        public AtWrongDateTimeException(string message) : base(message) { }

        public AtWrongDateTimeException(string message, string displayMessage) : base(message, displayMessage) { }

        protected AtWrongDateTimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
