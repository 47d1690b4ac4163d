/*
 * Defines an exception that carries a message and the exception that caused it.
 */
using System;


namespace Belvinix.Core.Data.Model.SkiRules
{
    public class RuleFormatException : Exception
    {
		/// <summary>
		/// Sole constructor, so both a message and an inner exception must be passed.
		/// </summary>
		public RuleFormatException(string message, Exception inner)
			: base(message, inner)
		{
		}
    }
}
