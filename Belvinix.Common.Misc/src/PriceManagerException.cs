/*
 * Base for price-handling failures: both public constructors pass the message as the display text
 * too and fix continueNext at false, the first also keeping the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class PriceManagerException : TerminateException
    {
        public PriceManagerException(string message, Exception inner):base(message, message, false, inner)
        {
        }

        public PriceManagerException(string message):base(message, message, false)
        {
        }

        protected PriceManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
