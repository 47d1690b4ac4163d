/*
 * Runs the statistics queries for zone occupancy, pass balance and booking counts. The public
 * methods without a DbManager go through Exec, which supplies one, and the overloads marked Cache
 * keep their results for 5 seconds. GetBookingDescriptions first finds the categories of stock
 * items of the requested kinds. For each category it then fills the booked and blocked counts from
 * BookingAccessor and counts the organization's matching items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.PaidZones;

namespace Belvinix.Core.Data.Access.Statistics
{
	public abstract partial class StatisticsAccessor : DataAccessor
	{
		/// <summary>
		/// The class is abstract, so instances come from the DataAccessor factory.
		/// </summary>
		public static StatisticsAccessor CreateInstance()
		{
			return CreateInstance<StatisticsAccessor>();
		}

		[Cache(MaxSeconds = 5)]
		public virtual List<ZoneView> SelectZoneViews(DbManager db)
		{
			// Only visits whose stock kind is PaidZoneVisitBack are counted.
			var visitBack = db.GetTable<PaidZoneVisit>().Where(_ => _.StockType == StockName.PaidZoneVisitBack);

			// Counts return visits with a positive amount whose owner is a client and not staff,
			// grouped by category. Categories with no such visits are left out.
			return
			(
				from gr in visitBack.Where(_ => _.Owner.Type == SuperAccountType.Client && _.Amount > 0 && !_.Owner.IsStuff).GroupBy(_ => _.StockCategory.Id)
				join c in db.GetTable<Category>() on gr.Key equals c.Id
				select new ZoneView { CurrentAmount = gr.Count(), CategoryId = gr.Key, CategoryName = c.Name, NN = c.NN }
			).ToList();
		}

		public List<ZoneView> SelectZoneViews()
		{
			return this.Exec(SelectZoneViews);
		}

		public PassBalance GetPassBalance(DateTime fromTime, DateTime toTime)
		{
			return this.Exec<PassBalance, DateTime, DateTime>(GetPassBalance, fromTime, toTime);
		}

		/// <summary>
		/// Finds the distinct category ids among stock items of the given kinds, whoever owns them,
		/// and loads those categories. Each entity is kept in Category for the later count queries.
		/// </summary>
		protected virtual List<BookingDescription> GetBookingCategories(DbManager db, StockName[] names)
		{
			var typeId = db.GetTable<AccountStock>()
				.Where(_ => names.Contains(_.StockType))
				.GroupBy(_ => _.StockCategory.Id)
				.Select(_ => _.Key);

			return db.GetTable<Category>().Where(_ => typeId.Contains(_.Id)).Select(_ => new BookingDescription { Name = _.Name, CategoryId = _.Id, Category = _ }).ToList();
		}

		public List<BookingDescription> GetBookingDescriptions(int organizationId, StockName[] names)
		{
			// The lambda adapts the three-argument overload to Exec, which passes the two extra
			// arguments through.
			return this.Exec((db, _organizationId, _names) => GetBookingDescriptions(db, _organizationId, _names),
				organizationId, names);
		}

		[Cache(MaxSeconds = 5)]
		public virtual List<BookingDescription> GetBookingDescriptions(DbManager db, int organizationId, StockName[] names)
		{
			var org = db.GetTable<SuperAccount>().FirstOrDefault(_ => _.Id == organizationId);

			// Returns an empty list when no account has the given organization id or when names is
			// empty.
			if (org == null || names.Length == 0)
				return new List<BookingDescription>();

			var cats = GetBookingCategories(db, names);

			var accessor = DataAccessor.CreateInstance<BookingAccessor>();

			// One timestamp serves every category, so all booked and blocked counts use the same
			// moment.
			var now = DateTimeExtensions.Now;

			foreach (var category in cats)
			{
				category.Booked = accessor.GetBookedCount(db, now, org, category.Category, names);
				category.Blocked = accessor.GetBlockedCount(db, now, org, category.Category, names);
				// The total counts only the organization's own items, while the category list
				// comes from items of any owner. A listed category can therefore have All of 0.
				category.All = db.GetTable<AccountStock>().Count(_ => _.Owner.Id == organizationId && names.Contains(_.StockType) && _.StockCategory.Id == category.CategoryId);
			}

			return cats;
		}
	}
}
