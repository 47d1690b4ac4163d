/*
 * A TerminateException whose message and display message are the same resource text, with
 * continueNext set to false.
 */
using System;

namespace Belvinix.Common.Misc
{
	[Serializable]
	public class OperationTimeNotSetException : TerminateException
	{
		public OperationTimeNotSetException()
			: base(CommonResources.OperationTimeNotSetException_OperationTimeNotSetException, CommonResources.OperationTimeNotSetException_OperationTimeNotSetException, false)
		{
		}
	}
}
