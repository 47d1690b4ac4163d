/*
 * Serves statistics straight from the database through a StatisticsAccessor. Before each query it
 * passes the query's name to the optional NotifyOnQuery callback.
 */
using System.Collections.Generic;
using Belvinix.Common;

namespace Belvinix.Core.Data.Access.Statistics
{
	public class DbStatsProvider : IStatsProvider
	{
		/// <summary>
		/// Static, so all instances share it. OnQuery swallows any exception the callback throws,
		/// so the callback cannot stop a query.
		/// </summary>
		public static System.Action<string> NotifyOnQuery;

		private readonly StatisticsAccessor _da = StatisticsAccessor.CreateInstance();

		private static void OnQuery(string message)
		{
			if (NotifyOnQuery == null)
				return;
			try
			{
				NotifyOnQuery(message);
			}catch{}
		}

		public List<ZoneView> GetZoneViews()
		{
			OnQuery("GetZoneViews");
			return _da.SelectZoneViews();
		}

		public PassBalance GetPassBalance(System.DateTime fromTime, System.DateTime toTime)
		{
			OnQuery("GetPassBalance");
			return _da.GetPassBalance(fromTime, toTime);
		}

		public List<BookingDescription> GetBookingDescriptions(int organizationId, StockName[] names)
		{
			OnQuery("GetBookingDescriptions");
			return _da.GetBookingDescriptions(organizationId, names);
		}
	}
}
