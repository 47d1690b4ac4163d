/*
 * Internal exception that only passes its message to the base Exception.
 */
using System;

namespace Belvinix.Core.Controllers
{
	internal class InvalidMasterTransactionException : Exception
	{
		public InvalidMasterTransactionException(string message) : base(message) { }
	}
}
