/*
 * Reads and writes activity records through BLToolkit, including their parent–child trees, their
 * schedules and the category (good) each one belongs to. Most operations come in pairs: an
 * overload without a DbManager hands the DbManager overload to Exec, and that overload does the
 * work on the given connection. Tree insertion recurses inside InternalTransaction. Tree loading
 * fetches the whole subtree in one query, links parents and children in memory, and calls
 * ReloadSchedule for every node. When only free schedules are wanted, ReloadSchedule first calls
 * DeletePreBooked and then compares booked counts with each place's capacity.
 */
namespace Belvinix.Core.Data.Access
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Belvinix.Core.Data.Model;
	using Belvinix.Core.Data.Model.Accounting;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Core.Data.Model.PlaceBooking;
	using Belvinix.Core.Data.Model.ScheduleObjects;
	using Belvinix.Core.Data.Model.Tariffs;
	using Belvinix.Common.Misc.DataAccess.Base;
	using Belvinix.Common.Misc.Extensions;
	using Belvinix.Common.Misc.Extensions.System;

	using BLToolkit.Aspects;
	using BLToolkit.Data;
	using BLToolkit.Data.Linq;

	using Base;

	public abstract class ActivityAccessor : StockDataAccess<Activity, ActivityAccessor>
	{
		/// <summary>
		/// Created once per accessor and shared by SelectAll and both SelectForGood paths.
		/// </summary>
		private readonly CategoryAccessor _categoryAccessor;

		protected ActivityAccessor()
		{
			_categoryAccessor = CategoryAccessor.CreateInstance();
		}

		public override int Insert(DbManager db, Activity newObj)
		{
			var result = InsertIndentity(db, newObj);
			// Clears change tracking after the insert so the object no longer reads as modified.
			newObj.AcceptChanges();
			return result;
		}

		/// <summary>
		/// Вставка деятельности с дочерними объектами
		/// </summary>
		/// <param name="newObj">The new obj.</param>
		/// <returns>
		/// Количество добавленных объектов
		/// </returns>
		public int InsertWithChilds(Activity newObj)
		{
			return Exec(InsertWithChilds, newObj);
		}
		
		/// <summary>
		/// A node is inserted before its children because its Id, read after InsertIndentity,
		/// becomes each child's ParentId. The result counts inserted nodes: a root with two leaf
		/// children gives 1 + 1 + 1 = 3.
		/// </summary>
		public int InsertWithChilds(DbManager db, Activity newObj)
		{
			return InternalTransaction(db, () =>
			{
				InsertIndentity(db, newObj);
				var activityId = newObj.Id;
				var result = 1;
				foreach (var child in newObj.Childs)
				{
					child.ParentId = activityId;
					result = result + InsertWithChilds(db, child);
				}

				newObj.AcceptChanges();
				return result;
			});
		}

		public Activity SelectByKeyWithChilds(int activityId)
		{
			return Exec(SelectByKeyWithChilds, activityId);
		}

		public Activity SelectByKeyWithChilds(DbManager db, int activityId)
		{
			// Id 0 returns null without querying.
			if (activityId == 0)
				return null;

			Activity selectedActivity = null;
			// Sorting by Depth and then ParentId puts every parent ahead of its children, which
			// the linking loop below relies on.
			var activities = new SqlQueryEx()
				.SelectTreeByRoot<Activity>(db, activityId)
				.OrderBy(a => a.Depth)
				.ThenBy(a => a.ParentId)
				.ToList();

			if (activities.Count == 0)
				return null;

			// lastActivity is only ever set to the root, so the quick path covers only the root's
			// direct children. Deeper nodes use the list lookup.
			Activity lastActivity = null;
			foreach (var activity in activities)
			{
				// Runs one schedule query per node of the tree.
				ReloadSchedule(db, activity);
				if (activity.Id == activityId)
				{
					selectedActivity = activity;
					lastActivity = activity;
				}
				else
				{
					var parentId = activity.ParentId;
					if (lastActivity != null && parentId == lastActivity.Id)//выборка предполагается по iParentId, pidDepth, iId
						lastActivity.AddChild(activity);
					else
					{
						// A linear search for each deeper node. SingleOrDefault throws if two rows
						// share an Id. A node whose parent is not in the list gets a null Parent
						// and is attached nowhere.
						var parent = activities.SingleOrDefault(a => a.Id == parentId);
						if (parent != null)
							parent.AddChild(activity);
						activity.Parent = parent;
					}
				}
			}

			// Only the root is marked with the Child load state.
			if (selectedActivity != null)
				selectedActivity.LoadState = StockLoadState.Child;

			return selectedActivity;
		}

		/// <summary>
		/// Loads all activities, all categories and every calendar referenced by an activity.
		/// MapResultSets then links these through the mapping schema instead of loading relations
		/// row by row.
		/// </summary>
		public override List<Activity> SelectAll(DbManager db)
        {
            var tableActivity = db.GetTable<Activity>();
            var tableCategory = _categoryAccessor.SelectAll(db);

            var qSchedule = from schedule in tableActivity
                            where schedule.Calendar != null
                            select schedule.Calendar;

            var activities = tableActivity.ToList();

            foreach (var activity in activities)
            {
                activity.LoadState = StockLoadState.Child;
            }

            RelationsHelper.MapResultSets(db.MappingSchema,
                           typeof(Activity), activities,
                           typeof(Category), tableCategory.ToList(),
                           typeof(Calendar), qSchedule.ToList());

            return activities;
        }

		/// <summary>
		/// Загрузка расписания в деятельность
		/// </summary>
		/// <param name="activity">Деятельность.</param>
		/// <param name="fromTime">Начало загружаемого расписания</param>
		/// <param name="toTime">Конец загружаемого расписания</param>
		/// <param name="showOnlyFree">Если выбрано, то возвращаются только не полностью забронированные объекты</param>
		/// <returns>Деятельность</returns>
		public Activity ReloadSchedule(Activity activity, DateTime? fromTime = null, DateTime? toTime = null, bool showOnlyFree = false)
		{
			return Exec(ReloadSchedule, activity, fromTime, toTime, showOnlyFree);
		}

		public virtual Activity ReloadSchedule(DbManager db, 
			[NotNull] Activity activity, 
			DateTime? fromTime = null, 
			DateTime? toTime = null, 
			bool showOnlyFree = false)
		{
			activity.Schedules.Clear();

			// The pre-booking cleanup runs before the booked amounts are read below.
			if (showOnlyFree)
			{
				var acInfoAccessor = ActivityBookingInfoAccessor.CreateInstance();
				acInfoAccessor.DeletePreBooked(db);
			}

			var tableActivitySchedules = db.GetTable<ActivitySchedule>();

			var q = from placeSchedule in tableActivitySchedules
					where placeSchedule.Activity.Id == activity.Id
					select placeSchedule;

			// Keeps schedules that overlap the window, and an open end (To null) counts as
			// unbounded. With a window of 10:00–12:00, a 9:00–10:00 schedule is dropped because
			// its To is not after 10:00, while 11:00-onwards is kept.
			if (fromTime != null || toTime != null)
				q = from placeSchedule in q
					where (toTime == null || placeSchedule.From <= toTime)
						  && (fromTime == null || placeSchedule.To == null || placeSchedule.To > fromTime)
					select placeSchedule;

			var schedules = (from schedule in q
							 select ActivitySchedule.Init(schedule, schedule.Place, activity, true)).ToList();

			activity.Schedules.Clear();

			if (schedules.Count > 0 & showOnlyFree)
			{

				var bookedPlaces = ActivityScheduleAccessor.CreateInstance().GetBookedPlacesAmount(db, schedules, DateTimeExtensions.LocalNow, null);

				var placeAccessor = PlaceAccessor.CreateInstance();
				// Caches places by Id, so a place shared by many schedules is loaded with its
				// children only once.
				var placesList = new Dictionary<int, Place>();

				foreach (var sched in schedules)
				{
					Place place;
					var placeId = sched.Place.Id;
					if (!placesList.TryGetValue(placeId, out place))
					{
						place = placeAccessor.SelectByKeyWithAllChilds(db, placeId);
						placesList[placeId] = place;
					}

					sched.Place = place;
				}

				// The inner join also drops schedules with no booked-places row. With
				// TotalQuantity 10, nine booked and reserved places keep a schedule and ten remove
				// it.
				schedules = (from sched in schedules
							 join placeInfo in bookedPlaces on sched.Id equals placeInfo.ActivityScheduleId
							 where placeInfo.BookedAndReservedPlaces < sched.Place.TotalQuantity
							 select sched).ToList();
			}

			foreach (var schedule in schedules)
				activity.Schedules.Add(schedule);

			// Marks the rebuilt schedule list as unchanged.
			activity.AcceptChanges();
			return activity;
		}

		public List<Activity> ActivitiesPaidByPayMean(PayMean payMean)
		{
			// Opens its own connection, which is disposed when the query finishes.
			using (var db = new DbManager())
				return ActivitiesPaidByAbonement(db, payMean);
		}

		public List<Activity> ActivitiesPaidByAbonement(DbManager db, PayMean payMean)
		{
			if (payMean == null)
				throw new ArgumentNullException("payMean");

			var tAct = db.GetTable<Activity>();
			var tTarif = db.GetTable<BaseTariff>();

			// Joins activities to tariffs by good. An activity appears once for every matching
			// tariff on that pay mean, so the list can hold repeats.
			var q = from at in tAct
					join tar in tTarif on at.Good.Id equals tar.Good.Id
					where tar.PayRight.Id == payMean.Id
					select at;

			return q.ToList();
		}


		public List<Activity> SelectForGood(int categoryId)
		{
			return Exec(SelectForGood, categoryId);
		}

		public List<Activity> SelectForGood(DbManager db, int categoryId)
		{
			Category category = _categoryAccessor.SelectByKey(db, categoryId);
			// An unknown category id gives an empty list, not null.
			if (category == null)
				return new List<Activity>();
			return SelectForGood(db, category);
		}

		public List<Activity> SelectForGood(Category category)
		{
			return Exec(SelectForGood, category);
		}

		public List<Activity> SelectForGood(DbManager db, Category category)
		{
			var result = db.GetTable<Activity>()
				.Where(@_ => @_.Good.Id == category.Id)
				.ToList();
			// Each result gets the passed category instance as its Good and is then marked
			// unchanged.
			result.ForEach(a =>
			{
				a.Good = category;
				a.AcceptChanges();
			});

			return result;
		}

		public bool ExcistsForGood(DbManager db, int categoryId)
		{
			// True as soon as any activity refers to that good id.
			return db.GetTable<Activity>()
				.FirstOrDefault(@_ => @_.Good.Id == categoryId) != null;
		}

		public bool ExcistsForGood(int categoryId)
		{
			return Exec(ExcistsForGood, categoryId);
		}

		public Activity LoadActivityBySchedule(int scheduleId)
		{
			return Exec(LoadActivityBySchedule, scheduleId);
		}

		public Activity LoadActivityBySchedule(DbManager db, int scheduleId)
		{
			ActivitySchedule schedule = ActivityScheduleAccessor.CreateInstance().SelectByKey(db, scheduleId);
			// Returns null when no schedule has that id.
			return schedule == null ? null : schedule.Activity;
		}

	}
}
