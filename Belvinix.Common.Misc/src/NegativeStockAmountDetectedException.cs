/*
 * Reports a negative stock amount; unlike the other exceptions here it derives straight from
 * Exception, so it has no display message or continueNext flag.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class NegativeStockAmountDetectedException : Exception
    {
        public NegativeStockAmountDetectedException() : this("") { }

        public NegativeStockAmountDetectedException(string message)
            : base(message)
        {
        }

        protected NegativeStockAmountDetectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
