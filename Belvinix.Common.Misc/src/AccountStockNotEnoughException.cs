/*
 * Signals an account stock shortfall as a TerminateException; constructors add no state and
 * forward to the base, the parameterless one passing an empty message.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class AccountStockNotEnoughException : TerminateException
    {
        public AccountStockNotEnoughException() : this("") { }

        public AccountStockNotEnoughException(string message) : base(message) { }

        public AccountStockNotEnoughException(string message, string displayMessage) : base(message, displayMessage) { }

        protected AccountStockNotEnoughException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
