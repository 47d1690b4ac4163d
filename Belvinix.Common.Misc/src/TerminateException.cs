/*
 * Exception that carries, alongside the ordinary message, a flag saying whether processing may
 * continue and a separate text meant for display. The public constructors all end in the
 * four-argument one, filling in false, null or the message itself where an argument is left out.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Misc
{
	[Serializable]
	public class TerminateException : Exception
	{
		private readonly bool _continue;
		private readonly string _displayMessage;

		/// <summary>
		/// Passes an empty message; through the (string, bool) constructor the display message is
		/// empty as well.
		/// </summary>
		public TerminateException(bool continueNext)
			: this("", continueNext)
		{
		}

		/// <summary>
		/// Reads the same "_continue" key that GetObjectData writes, so the two key names must stay
		/// in step.
		/// </summary>
		protected TerminateException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_continue = info.GetBoolean("_continue");
		}

		public TerminateException(string message, string displayMessage, bool continueNext, Exception inner)
			: base(message, inner)
		{
			_continue = continueNext;
			_displayMessage = displayMessage;
		}

		public TerminateException(string message, string displayMessage, bool continueNext)
			: this(message, displayMessage, continueNext, null)
		{
		}

		/// <summary>
		/// continueNext defaults to false here.
		/// </summary>
		public TerminateException(string message)
			: this(message, false)
		{
		}

		public TerminateException(string message, string displayMessage)
			: this(message, displayMessage, false)
		{
		}

		/// <summary>
		/// Reuses the message as display text, so new TerminateException("x", true) has
		/// DisplayMessage "x".
		/// </summary>
		public TerminateException(string message, bool continueNext)
			: this(message, message, continueNext, null)
		{
		}

		public bool Continue { get { return _continue; } }

		public string DisplayMessage { get { return _displayMessage; } }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only _continue is added to the serialized data, in addition to what the base
			// Exception stores.
			info.AddValue("_continue", _continue);
		}
	}
}
