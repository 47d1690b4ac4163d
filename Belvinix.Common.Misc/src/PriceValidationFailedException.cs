/*
 * Price validation failure that inherits PriceManagerException's constructor behaviour, so the
 * display text equals the message and continueNext stays false.
 */
using System;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class PriceValidationFailedException : PriceManagerException
    {
        /// <summary>
        /// Passes an empty message when none is given.
        /// </summary>
        public PriceValidationFailedException() : this("") { }

        public PriceValidationFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        public PriceValidationFailedException(string message)
            : base(message)
        {
        }
    }
}
