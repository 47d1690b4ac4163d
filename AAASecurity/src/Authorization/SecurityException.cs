using System;

using AAASecurity.Properties;
using System.Runtime.Serialization;

namespace AAASecurity.Authorization {
	/// <summary>
	/// Exception that is throwes if subject doesn't have permission to execute SecurityObject
	/// </summary>
	[Serializable]
	public class SecurityException : Exception  {
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityException"/> class.
		/// </summary>
		public SecurityException(): base(Resources.AuthirizationError) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityException"/> class with specified message.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		public SecurityException(string msg): base(msg) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityException"/> class with specified message.
		/// </summary>
		/// <param name="msg">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public SecurityException(string msg, Exception innerException): base(msg, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityException"/> class.
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		public SecurityException(Exception innerException): base(innerException.Message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="info"></paramref> is null.</exception>
		protected SecurityException(SerializationInfo info, StreamingContext context): base(info, context) {
		}
	}
}
