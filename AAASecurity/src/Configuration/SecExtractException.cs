/*
 * Internal exception carrying a message and optional inner cause, with the usual constructors plus
 * serialization support.
 */
using System;
using System.Runtime.Serialization;

namespace AAASecurity.Configuration {
    [Serializable]
    internal class SecExtractException : System.Exception {
        public SecExtractException() {

        }

        public SecExtractException(string msg) : base(msg) {

        }

        public SecExtractException(string msg, Exception innerException) : base(msg, innerException) {

        }

        /// <summary>
        /// Reuses the inner exception's message, so the wrapper reads the same as its cause.
        /// </summary>
        public SecExtractException(Exception innerException) : base(innerException.Message, innerException) {

        }

        protected SecExtractException(SerializationInfo info, StreamingContext context) : base(info, context) {

        }
    }
}
