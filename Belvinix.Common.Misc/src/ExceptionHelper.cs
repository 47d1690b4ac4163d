/*
 * Records an exception together with its source through ExceptionReporter. The second method
 * performs the same save wrapped in ExecIgnoreException.
 */
using System;
using ALVITIA.Common.Exceptions;

namespace Belvinix.Common.Misc
{
	public static class ExceptionHelper
	{
		public static void SaveException(Exception ex, object source)
		{
		    new ExceptionReporter(new ExceptionDescription(source, ex, false, false), true).Save();
		}

		public static void SaveExceptionIgnoreError(Exception ex, object source)
		{
		    new Action<Exception, object>(SaveException).ExecIgnoreException(ex, source);
		}
	}
}
