/*
 * Signals that a maximum count was reached, as a TerminateException that adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
    [Serializable]
    public class MaxTimesAchievedException : TerminateException
    {
        public MaxTimesAchievedException(bool continueNext) : base(continueNext) { }
        /// <summary>
        /// Defaults continueNext to true by chaining to the bool overload rather than to the
        /// message overloads.
        /// </summary>
        public MaxTimesAchievedException() : this(true) { }

        public MaxTimesAchievedException(string message) : base(message) { }

        public MaxTimesAchievedException(string message, string displayMessage) : base(message, displayMessage) { }

        protected MaxTimesAchievedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
