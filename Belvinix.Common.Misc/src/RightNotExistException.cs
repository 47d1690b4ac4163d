/*
 * Signals a missing right as a TerminateException; every public constructor funnels into the
 * three-argument form, filling in the default display text and continueNext true where the caller
 * omits them.
 */
using System;

using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable()]
    public class RightNotExistException : TerminateException
    {
        public static readonly string DefaultDisplayMessage = "Нет права";
        public RightNotExistException(string message, string displayMessage, bool continueNext) : base(message, displayMessage, continueNext) { }
        public RightNotExistException(string message, bool continueNext) : this(message, DefaultDisplayMessage, continueNext) { }

        /// <summary>
        /// Keeps the caller's continueNext but leaves the message null and uses the default display
        /// text.
        /// </summary>
        public RightNotExistException(bool continueNext) : this(null, continueNext) { }

        public RightNotExistException(string message) : this(message, true) { }
        public RightNotExistException(string message, string displayMessage) : this(message, displayMessage, true) { }

        /// <summary>
        /// Chains to (null), then (null, true), then (null, DefaultDisplayMessage, true), so the
        /// message stays null.
        /// </summary>
        public RightNotExistException() : this(null) { }

        protected RightNotExistException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
