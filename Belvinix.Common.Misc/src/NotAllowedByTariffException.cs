/*
 * Signals an action the tariff does not allow, as a TerminateException; constructors forward to
 * the base, and the parameterless one passes an empty message.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class NotAllowedByTariffException : TerminateException
    {
        public NotAllowedByTariffException() : this("") { }

        public NotAllowedByTariffException(string message) : base(message) { }

        public NotAllowedByTariffException(string message, string displayMessage) : base(message, displayMessage) { }

        protected NotAllowedByTariffException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
