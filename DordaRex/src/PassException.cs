/*
 * Exception for a failed pass that can carry a second, user-facing text in MessageToDisplay beside
 * the logged Message.
 */
using System;

namespace DordaRex
{
    public class PassException : Exception
    {
        /// <summary>
        /// With this overload MessageToDisplay stays null, so callers must not assume it is set.
        /// </summary>
        public PassException(string inMessage) : base(inMessage) { }
        public PassException(string inMessageToDisplay, string inMessage)
            : base(inMessage)
        {
            Init(inMessageToDisplay);
        }
        public PassException(string inMessageToDisplay, string inMessage, Exception inInnerException)
            : base(inMessage, inInnerException)
        {
            Init(inMessageToDisplay);
        }

        public string MessageToDisplay { get; private set; }

        private void Init(string inMessageToDisplay)
        {
            MessageToDisplay = inMessageToDisplay;
        }
    }
}
