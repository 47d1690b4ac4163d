/*
 * Base class that gives subclasses a progress helper. The helper forwards a percent and a message
 * to a BackgroundWorker and does nothing when the worker is null.
 */
using System.ComponentModel;
using ALVITIA.Common;

namespace Belvinix.Common.Misc
{
	public class Heater
	{
		protected static void ReportProgress(BackgroundWorker worker, int percent, string message)
		{
			if (worker == null)
				return;

			worker.ReportProgress(percent, message);
		}
	}
}
