/*
 * Signals a missing tariff as a TerminateException; constructors forward to the base, and the
 * parameterless one passes an empty message.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class TariffNotExistException : TerminateException
    {
        public TariffNotExistException() : this("") { }

        public TariffNotExistException(string message) : base(message) { }

        public TariffNotExistException(string message, string displayMessage) : base(message, displayMessage) { }

        protected TariffNotExistException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
