/*
 * Defines two exception types that each carry a settable integer Number beside the message, with
 * every constructor chaining to the three-argument form that stores it.
 */
using System;

namespace Belvinix.Core.Data.Model.Pos
{
    [Serializable]
    public class PosPrinterException : Exception
    {
        /// <summary>
        /// Number is 0 and InnerException is null when only a message is given.
        /// </summary>
        public PosPrinterException(string message) : this(message, 0) { }

        public PosPrinterException(string message, int n) : this(message, n, null) { Number = n; }

        public PosPrinterException(string message, Exception innerException) : this(message, 0, innerException) { }

        /// <summary>
        /// The message and inner exception go to Exception; Number is stored here.
        /// </summary>
        public PosPrinterException(string message, int n, Exception innerException)
            : base(message, innerException)
        {
            Number = n;
        }

        public int Number { get; set; }
    }

    [Serializable]
    public class BankException : Exception
    {
        public BankException(string message) : this(message, 0) { }

        public BankException(string message, int n) : this(message, n, null) { Number = n; }

        /// <summary>
        /// Callers that pass only a message reach this through the two-argument overload, with n 0
        /// and a null inner exception.
        /// </summary>
        public BankException(string message, int n, Exception innerException)
            : base(message, innerException)
        {
            Number = n;
        }

        public int Number { get; set; }
    }
}
