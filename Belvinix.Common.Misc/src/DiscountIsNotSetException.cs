/*
 * Signals that no discount was set, as a TerminateException that adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class DiscountIsNotSetException : TerminateException
    {
        /// <summary>
        /// Without arguments, the fixed Russian text goes in as the message through the
        /// single-string overload.
        /// </summary>
        public DiscountIsNotSetException() : this("Скидка не задана") { }

        public DiscountIsNotSetException(string message) : base(message) { }

        public DiscountIsNotSetException(string message, string displayMessage) : base(message, displayMessage) { }

        protected DiscountIsNotSetException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
