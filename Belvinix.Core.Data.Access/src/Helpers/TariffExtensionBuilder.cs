/*
 * Static helpers that set a tariff's dependence mode on its template and fill its extension tree
 * with day-type, schedule-interval, tag, client-category and place-type nodes. Each node is
 * created by its type's CreateInstance and attached with Add, either to the tariff's root
 * extension or to a given parent. Validate dispatches on the dependence mode and tops up missing
 * day-type or interval nodes against reference lists. SetDefaults pushes allow and amount values
 * down to the leaf nodes. The comparison loops cast child nodes to the type the mode implies, so
 * the tree is expected to match the mode set here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

using BLToolkit.EditableObjects;
using Belvinix.Core.Data.Model.PlaceBooking;


namespace Belvinix.Core.Data.Access.Helpers
{
    /// <summary>
    /// Построитель расширений для тарифов
    /// </summary>
    public static class TariffExtensionBuilder
    {


        /// <summary>
        /// Marks the tariff as depending on neither days nor schedules; existing extension nodes
        /// are left as they are.
        /// </summary>
        public static void SimpleExtension(BaseTariff tariff)
        {
            tariff.Template.Dependence = TarriffDependence.None;
        }

        /// <summary>
        /// Appends one day node per entry, so a duplicate in dayTypes gives a duplicate node.
        /// </summary>
        public static void DayExtension(BaseTariff tariff, List<DayType> dayTypes)
        {
            tariff.Template.Dependence = TarriffDependence.ByDayType;

            foreach (DayType day in dayTypes)
            {
                DayTariffExtension de = GetDayExtension(day);

                tariff.Extension.Add(de);
            }
        }

        public static void AddDayTypeExtension(TariffExtensionBase extension, DayType day)
        {
            DayTariffExtension de = GetDayExtension(day);
            extension.Add(de);
        }

        private static DayTariffExtension GetDayExtension(DayType day)
        {
            DayTariffExtension de = DayTariffExtension.CreateInstance<DayTariffExtension>();
            de.DayType = day;
            return de;
        }

        /// <summary>
        /// One schedule node is added under the root for each timing interval; a schedule with
        /// three intervals gives three nodes.
        /// </summary>
        public static void ScheduleExtension(BaseTariff tariff, Schedule schedule)
        {
            tariff.Template.Dependence = TarriffDependence.BySchedule;
            AddScheduleExtension(tariff.Extension, schedule);
            
        }

		public static void AddScheduleExtension(TariffExtensionBase parent, Schedule schedule)
		{
			foreach (TimingInterval t in schedule.TimingIntervals)
			{
				ScheduleTariffExtension se = GetSheduleExtension(schedule, t);
				parent.Add(se);
			}
		}

        /// <summary>
        /// Returns the new node so the caller can keep configuring it.
        /// </summary>
        public static AccountTagTariffExtension AddTagExtension(TariffExtensionBase parent, Tag tag)
        {

            AccountTagTariffExtension tE = AccountTagTariffExtension.CreateInstance();
            tE.Tag = tag;
            parent.Add(tE);
            return tE;
        }

        /// <summary>
        /// Adds one client-category node per list item, in list order.
        /// </summary>
        public static void AddClientCategoryExtension(TariffExtensionBase parent, List<ClientCategory> cats)
        {
            cats.ForEach(a => parent.Add(ClientCategoryTariffExtension.CreateInstance(a)));
        }

        public static void AddPlaceTypeyExtension(TariffExtensionBase parent, List<PlaceType> placeTypes)
        {
            placeTypes.ForEach(a => parent.Add(PlaceTypeTariffExtension.CreateInstance(a)));
        }

        private static ScheduleTariffExtension GetSheduleExtension(Schedule schedule, TimingInterval t)
        {
            ScheduleTariffExtension se = ScheduleTariffExtension.CreateInstance<ScheduleTariffExtension>();
            se.Schedule = schedule;
            se.Interval = t;
            return se;
        }

        

        /// <summary>
        /// Builds a two-level tree: one day node per key, each holding one schedule node per timing
        /// interval of that day's schedule. The schedule itself is enumerated as TimingInterval
        /// items.
        /// </summary>
        public static void DayScheduleExtension(BaseTariff tariff, Dictionary<DayType, Schedule> links)
        {
            tariff.Template.Dependence = TarriffDependence.ByDaySchedule;

            foreach (DayType day in links.Keys)
            {
                DayTariffExtension de = DayTariffExtension.CreateInstance<DayTariffExtension>();
                de.DayType = day;
                foreach (TimingInterval t in links[day])
                {
                    ScheduleTariffExtension se = ScheduleTariffExtension.CreateInstance<ScheduleTariffExtension>();
                    se.Schedule = links[day];
                    se.Interval = t;
                    de.Add(se);
                }

                tariff.Extension.Add(de);
            }
        }


        #region Валидатор

        /// <summary>
        /// Returns true only from the ByDaySchedule path, when a day type in dayTypes has no day
        /// node; the other known modes return false. The ByDayType, BySchedule and ByDaySchedule
        /// paths may add missing nodes, so the call can change the tariff.
        /// </summary>
        public static bool Validate(BaseTariff tariff, List<DayType> dayTypes,List<Schedule> shedules)
        {
            if (tariff == null)
            {
                throw new ArgumentNullException("tariff");
            }
            if (dayTypes == null)
            {
                throw new ArgumentNullException("dayTypes");
            }
            if (shedules == null)
            {
                throw new ArgumentNullException("shedules");
            }
            switch (tariff.Template.Dependence)
            {
                case TarriffDependence.None:
                    return false;
                case TarriffDependence.ByDayType:
                    return ValidateDayType(tariff,dayTypes);
                case TarriffDependence.BySchedule:
                    return ValidateSchedule(tariff,shedules);
                case TarriffDependence.ByDaySchedule:
                    return ValidateDaySchedule(tariff, dayTypes, shedules);
                case TarriffDependence.Complex:
                    return false;
                default:
                    throw new InvalidOperationException("Неизвестный тип зависимости: " +tariff.Template.Dependence );
            }
        }

        /// <summary>
        /// Обновляет расширения тестовых интервалов расписаний
        /// </summary>
        private static bool ValidateDaySchedule(BaseTariff tariff, List<DayType> dayTypes, List<Schedule> shedules)
        {
            // Schedule children are topped up before the day coverage check, so intervals are
            // added even when true is returned.
            foreach (TariffExtensionBase te in tariff.Extension)
            {
                ValidateScheduleTimingIntervals(te, shedules);
            }
            foreach (DayType day in dayTypes)
            {
                bool found = false;
                foreach (TariffExtensionBase te in tariff.Extension)
                {
                    // Every top-level node is cast to DayTariffExtension, because this mode
                    // expects only day nodes at the root.
                    if (((DayTariffExtension)te).DayType.Equals(day))
                    {
                        found = true;
                        break;
                    }
                }
                // Stops at the first uncovered day type without adding a node for it, unlike
                // ValidateDayType.
                if (!found) return true;
            }
            return false;
        }

        /// <summary>
        /// Обновляет расширения тестовых интервалов расписаний
        /// </summary>
        private static bool ValidateSchedule(BaseTariff tariff, List<Schedule> shedules)
        {
            // An empty root has no schedule to compare against, so nothing is added.
            if(tariff.Extension.Extensions.Count <= 0)
            {
                return false;
            }
            ValidateScheduleTimingIntervals(tariff.Extension, shedules);
            return false;
        }

        private static void ValidateScheduleTimingIntervals(TariffExtensionBase extension, List<Schedule> shedules)
        {
            // Returns early when there are no children, when the first child is not a schedule
            // node, or when its schedule is already committed. The first child's schedule stands
            // for the whole node.
            if (extension.Extensions.Count == 0 || !(extension.Extensions[0] is ScheduleTariffExtension) || ((ScheduleTariffExtension)extension.Extensions[0]).Schedule.IsCommitted)
            {
                return;
            }
            // First throws if no schedule in shedules has that Id.
            Schedule schedule = shedules.Where(s => s.Id == ((ScheduleTariffExtension) extension[0]).Schedule.Id).First();
            foreach (TimingInterval t in schedule.TimingIntervals)
            {
                bool found = false;
                foreach (TariffExtensionBase te in extension.Extensions)
                {
                    // Intervals are matched with Equals. Each interval missing from the children
                    // gets a new node, so a schedule grown from two to three intervals gains one
                    // node.
                    if (((ScheduleTariffExtension)te).Interval.Equals(t))
                    {
                        found = true;
                        break;
                    }
                }
                if(!found) extension.Add(GetSheduleExtension(schedule, t));
            }
        }

        private static bool ValidateDayType(BaseTariff tariff, List<DayType> dayTypes)
        {
            foreach (DayType day in dayTypes)
            {
                bool found = false;
                foreach (TariffExtensionBase te in tariff.Extension.Extensions)
                {
                    if (((DayTariffExtension)te).DayType.Equals(day))
                    {
                        found = true;
                        break;
                    }
                }
                // Missing day types are appended to the root, so afterwards each entry of dayTypes
                // has a day node.
                if(!found) tariff.Extension.Add(GetDayExtension(day));
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Leaves the tariff unchanged and returns the uncovered day types in input order; a
        /// missing day listed twice is returned twice.
        /// </summary>
        public static List<DayType> GetDaysToAdd(BaseTariff tariff, List<DayType> days)
        {
            List<DayType> toAdd = new List<DayType>();
            foreach (DayType day in days)
            {
                bool found = false;
                foreach (TariffExtensionBase te in tariff.Extension)
                {
                    if (((DayTariffExtension)te).DayType.Equals(day))
                    {
                        found = true;
                        break;
                    }
                }
                if(!found) toAdd.Add(day);
            }
            return toAdd;
        }

        #region Работа с дефолтами тарифов

        /// <summary>
        /// A null argument leaves that property unchanged, so allow or amount can be set alone.
        /// </summary>
        public static void SetDefaults(BaseTariff tariff, bool? allow, decimal? amount)
        {
            SetDefaults(tariff.Extension, allow, amount);
        }

        private static void SetDefaults(TariffExtensionBase tariffExtension, bool? allow, decimal? amount)
        {
            // Only leaves receive values and inner nodes are recursed into; in a day/schedule
            // tree, the schedule nodes get Allow and Amount while the day nodes keep theirs.
            if (tariffExtension.Extensions.Count == 0)
            {
                if (allow.HasValue) tariffExtension.Allow = allow.Value;
                if (amount.HasValue) tariffExtension.Amount = amount.Value;
            }
            else
            {
                tariffExtension.Extensions.ForEach(e => SetDefaults(e, allow, amount));
            }
        }

        #endregion
    }
}
