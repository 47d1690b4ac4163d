/*
 * Signals a software license problem as a TerminateException; every public constructor passes
 * continueNext as false to the base, whatever else it receives.
 */
using System.Runtime.Serialization;
using System;

namespace Belvinix.Common.Misc
{   
    [Serializable]
    public class SoftwareLicenseTerminateException : TerminateException
    {
        public SoftwareLicenseTerminateException(string message) : base(message, false) { }

        public SoftwareLicenseTerminateException(string message, string displayMessage) : base(message, displayMessage, false) { }

        /// <summary>
        /// With no separate display text given, the message doubles as the display text while the
        /// inner exception is kept.
        /// </summary>
        public SoftwareLicenseTerminateException(string message, Exception inner) : base(message, message, false, inner) { }
        public SoftwareLicenseTerminateException(string message, string displayMessage, Exception inner) : base(message, displayMessage, false, inner) { }

        protected SoftwareLicenseTerminateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
