/*
 * Exception for cashier operations that carries an integer Number (0 unless given) besides the
 * message and inner exception; every constructor chains to the full one.
 */
using System;

namespace Belvinix.Core.SkiKassir
{
    public class CashierException : Exception
    {
        private int _number;

        public int Number
        {
            get { return _number; }
        }

        public CashierException(string message) : this(message, 0, null)
        {
        }

        public CashierException(string message, int n) : this(message, n, null)
        {
        }

        public CashierException(string message, Exception innerException) : this(message, 0, innerException)
        {
        }

        public CashierException(string message, int n, Exception innerException) : base(message, innerException)
        {
            _number = n;
        }
    }
}
