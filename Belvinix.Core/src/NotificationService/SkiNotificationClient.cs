/*
 * Sends notifications about master transactions to an external notification service over a WCF
 * basic HTTP binding. Notify checks the global setting and hands the work to a background task.
 * NotifyInternal loads export operations for the transaction ids and gathers categories,
 * organisations and clients from the transaction details. It then passes the assembled
 * SkiExportData to a shared client held in a static field. OnOperation and OnBatch start yet
 * another task for the channel call, and errors in these background steps are logged rather than
 * returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Belvinix.Common.Export;
using Belvinix.Common.Extensibility;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Export;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Transactions;
using BLToolkit.Data;
using BLToolkit.Mapping;
using NLog;

namespace Belvinix.Core.NotificationService
{
	public class SkiNotificationClient : System.ServiceModel.ClientBase<Belvinix.Common.Extensibility.ISkiNotificationService>, Belvinix.Common.Extensibility.ISkiNotificationService
	{
		/// <summary>
		/// Shared by all notifications; NotifyInternal creates it on first use and replaces it
		/// after a fault.
		/// </summary>
		private static SkiNotificationClient _instance;

		public SkiNotificationClient(string address) : this(new System.ServiceModel.EndpointAddress(address))
		{
		}

		public SkiNotificationClient(System.ServiceModel.EndpointAddress address) : base(new System.ServiceModel.BasicHttpBinding(), address)
		{
		}

		public static void Notify(System.Collections.Generic.List<MasterTransaction> transactions)
		{
			var config = Configuration<GlobalConfiguration, EmptyConfig>.Global;
			var useNotification = config.Notification.UseNotification;
			if (useNotification == false)
				return;

			// Notify returns before the work is done, and the task reads the same list object
			// later.
			System.Threading.Tasks.Task.Factory.StartNew(() => NotifyInternal(transactions));
		}

		private static readonly object _syncRoot = new object();
		private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		private static void NotifyInternal(List<MasterTransaction> transactions)
		{
			var totalTime = new System.Diagnostics.Stopwatch();
			try
			{
				_logger.Trace("NotifyInternal transactions.Count = {0}", transactions.Count);
			    totalTime.Start();

				// The shared client is created lazily, and again whenever it has faulted, under the
				// lock, so tasks starting at the same moment cannot build two instances.
				lock (_syncRoot)
				{
					if (_instance == null || _instance.State == System.ServiceModel.CommunicationState.Faulted)
					    _instance = new SkiNotificationClient(new System.ServiceModel.EndpointAddress(Configuration<GlobalConfiguration, EmptyConfig>.Global.Notification.NotificationUrl));
				}

				var operations = new List<SkiExportData.Operation>();
				using(var db = new BLToolkit.Data.DbManager())
                {
                    // The transaction is used only to read with uncommitted visibility, and is
                    // rolled back once the select is done.
                    db.BeginTransaction(IsolationLevel.ReadUncommitted);
                    operations = ExportAccessor.CreateInstance().SelectOperations(db, transactions.Select(a => a.Id).ToList(), false);
                    db.RollbackTransaction();
                }

				var notifi = new SkiExportData();
				// Null stock infos are skipped and duplicate categories removed; the query runs
				// when ToList is called below.
				var categories =
					transactions
						.SelectMany(a => a.Details)
						.SelectMany(a => new[] { a.StockInfoFrom, a.StockInfoTo })
						.Where(a => a != null)
						.Select(a => a.StockCategory)
						.Distinct()
						.Select(a => new SkiExportData.Category { Id = a.Id, Name = a.Name, NN = a.NN, StockType = a.StockType });
				notifi.Operations   = operations;
				notifi.Categories = categories.ToList();

				// This lazy query is enumerated separately by orgs and clients, and an owner that
				// is neither organisation nor client appears in neither list.
				var accounts = transactions
					.SelectMany(a => a.Details)
					.SelectMany(a => new[] { a.StockInfoFrom, a.StockInfoTo })
					.Where(a => a != null)
					.Select(a => a.Owner);

				var orgs = accounts
					.Where(a => a.IsOrganization)
					.Distinct();

				var clients = accounts
					.Where(a => a.IsClient)
					.Distinct().ToList();

				var list = new List<SkiExportData.Client>(clients.Count);
				foreach (var client in clients)
				{
					var clientValue = new SkiExportData.Client { Id = client.Id, IsStuff = client.IsStuff };
					if (client.PersonalInfo != null)
					{
						// Personal info is copied onto the matching members of the export client
						// only when it is present.
						Map.ObjectToObject(client.PersonalInfo, clientValue);
					}
					list.Add(clientValue);
				}

				notifi.Clients	     = list;
				notifi.Organizations = orgs.Select(a => new SkiExportData.Organization() {Id = a.Id, Name = a.Name}).ToList();
				notifi.IsOperation = true;
				notifi.ExportTime = Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.Now;

				// OnOperation starts its own task, so this returns before the send, and _instance
				// is read here outside the lock.
				_instance.OnOperation(notifi);
			}
			catch (System.Exception e)
			{
				// Any failure while building or sending is logged here, so the task does not end
				// with an exception.
				_logger.Error(e);
			}
			finally
			{
			    totalTime.Stop();
                // Logged in finally, so the duration is written on failure too.
                _logger.Trace("NotifyInternal duration {0}ms, {1}ticks", totalTime.ElapsedMilliseconds, totalTime.ElapsedTicks);
            }
		}

		public void OnOperation(Belvinix.Common.Export.SkiExportData operation)
		{
			DoAsync(OnOperationSync, operation);
		}

	    public void OnBatch(SkiExportData operation)
	    {
            DoAsync(OnBatchSync, operation);
        }

	    public void OnBatchSync(SkiExportData operation)
	    {
	        try
	        {
	            // Channel errors are logged and swallowed, so the task started by DoAsync never
	            // faults from them.
	            Channel.OnBatch(operation);
	        }
	        catch (Exception e)
	        {
	            _logger.Error(e);
	        }
        }

	    public void OnOperationSync (Belvinix.Common.Export.SkiExportData operation)
		{
			try
			{
				Channel.OnOperation(operation);
			}
			catch (System.Exception e)
			{
                _logger.Error(e);
			}
		}

		[System.Diagnostics.DebuggerStepThrough]
		private static void DoAsync<T>(Action<T> a, T val)
		{
			// The task is created and started separately; nothing waits on it or reads its result.
			var tsk = new Task(() => a(val));
			tsk.Start();
		}
	}
}
