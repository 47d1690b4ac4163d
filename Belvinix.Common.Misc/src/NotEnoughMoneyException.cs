/*
 * Signals a lack of money as a TerminateException and can also carry the required and available
 * amounts for a caller to show or compare.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class NotEnoughMoneyException : TerminateException
    {
        public NotEnoughMoneyException(bool continueNext) : base(continueNext) { }

        public NotEnoughMoneyException(string message) : base(message) { }

        public NotEnoughMoneyException(string message, string displayMessage) : base(message, displayMessage) { }

        /// <summary>
        /// Only this constructor fills MoneyNeed and MoneyActual, after the two-string constructor
        /// has run; every other constructor here leaves both at zero.
        /// </summary>
        public NotEnoughMoneyException(string message, string displayMessage, decimal moneyNeed, decimal moneyActual)
            : this(message, displayMessage) 
        {
            this.MoneyActual = moneyActual;
            this.MoneyNeed = moneyNeed;
        }

        /// <summary>
        /// Defaults continueNext to true by chaining to the bool overload.
        /// </summary>
        public NotEnoughMoneyException() : this(true) { }

        protected NotEnoughMoneyException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public decimal MoneyNeed { get; private set; }

        public decimal MoneyActual { get; private set; }
    }
}
