/*
 * Provides statistics from a remote service over net.tcp when one is configured and reachable, and
 * from the database otherwise. The constructor reads the service address from storage and opens a
 * WCF client. Each query tries that client first; on any exception it aborts and drops the client.
 * After that, every later call on this instance goes to DbStatsProvider, because nothing reopens
 * the client. Provider hands out a single instance, created on first use.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Misc;

namespace Belvinix.Core.Data.Access.Statistics
{
	public class MixedStatsProvider : IStatsProvider, IDisposable
	{
		private const string ZoneMonitorKey = "SkiBelvinix2.StatsProvider.Url";

		/// <summary>
		/// The shared instance returned by Provider, created on first access.
		/// </summary>
		private static IStatsProvider _this;

		private readonly DbStatsProvider _dbProvider = new DbStatsProvider();

		private Client _wcfClient;

		protected MixedStatsProvider()
		{
			TryInitWcf();
		}

		public static IStatsProvider Provider
		{
			get
			{
				return _this ?? (_this = new MixedStatsProvider());
			}
		}

		public void Dispose()
		{
			// Suppressing finalization stops the finalizer from closing the client a second time.
			GC.SuppressFinalize(this);
			CloseClient();
		}

		public List<ZoneView> GetZoneViews()
		{
			try
			{
				// A null client means no address was configured, the open failed, or an earlier
				// call failed; in each case the database answers.
				if (_wcfClient != null)
					return _wcfClient.GetZoneViews();
			}
			catch(Exception)
			{
				CloseClient();
			}
			return _dbProvider.GetZoneViews();
		}

		public PassBalance GetPassBalance(DateTime fromTime, DateTime toTime)
		{
			try
			{
				if (_wcfClient != null)
					return _wcfClient.GetPassBalance(fromTime, toTime);
			}
			catch (Exception)
			{
				CloseClient();
			}
			return _dbProvider.GetPassBalance(fromTime, toTime);
		}

		public List<BookingDescription> GetBookingDescriptions(int organizationId, StockName[] names)
		{
			try
			{
				if (_wcfClient != null)
					return _wcfClient.GetBookingDescriptions(organizationId, names);
			}
			catch (Exception)
			{
				CloseClient();
			}
			return _dbProvider.GetBookingDescriptions(organizationId, names);
		}

		private void TryInitWcf()
		{
			try
			{
				var address = GetServiceAddress();
				// An empty or missing address leaves _wcfClient null, and so does any exception
				// while creating or opening the client.
				if (!String.IsNullOrEmpty(address))
				{
					_wcfClient = new Client(address);
					_wcfClient.Open();
				}
			}
			catch(Exception)
			{
				_wcfClient = null;
			}
		}

		public static string GetServiceAddress()
		{
			// The address is stored under ZoneMonitorKey. SetServiceAddress changes it, but an
			// instance reads it only in its constructor.
			return StorageAccessor<StorageBase<object>, object>.GetString(ZoneMonitorKey);
		}

		public static void SetServiceAddress(string host)
		{
			StorageAccessor<StorageBase<object>, object>.SetString(ZoneMonitorKey, host);
		}

		private void CloseClient()
		{
			// Calls Abort and ignores any exception it throws.
			if (_wcfClient != null)
				((Action)_wcfClient.Abort).ExecIgnoreException();
			_wcfClient = null;
		}

		~MixedStatsProvider()
		{
			CloseClient();
		}


		/// <summary>
		/// Forwards each IStatsProvider call to the remote channel over a net.tcp binding with no
		/// security.
		/// </summary>
		private class Client : ClientBase<IStatsProvider>, IStatsProvider
		{
			public Client(string address) : base(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address))
			{
			}

			public List<ZoneView> GetZoneViews()
			{
				return Channel.GetZoneViews();
			}

			public PassBalance GetPassBalance(DateTime fromTime, DateTime toTime)
			{
				return Channel.GetPassBalance(fromTime, toTime);
			}

			public List<BookingDescription> GetBookingDescriptions(int organizationId, StockName[] names)
			{
				return Channel.GetBookingDescriptions(organizationId, names);
			}
		}
	}
}
