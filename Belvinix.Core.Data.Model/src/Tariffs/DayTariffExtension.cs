/*
 * Two tariff extensions that apply a tariff only on a given day type, or only inside a given
 * schedule interval. Each one checks the price context first. On a mismatch it sets StopBranch,
 * marks the price as not allowed and returns. On a match it sets StopExtensions and lets the base
 * compute the price. Clone copies the references to the day type, schedule and interval, not
 * copies of them.
 */
using System.Linq;
using Belvinix.Core.Data.Model.ScheduleObjects;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// Тарифное расширение по типу дня
    /// </summary>
    [MapField("DayTypeId", "DayType.Id")]
    public abstract class DayTariffExtension : TariffExtensionBase
    {
        protected DayTariffExtension()
        {
            Type = ExtensionType.Day;
            // Accepting right after Type is set keeps a new extension from starting out dirty.
            AcceptChanges();
        }

        public abstract DayType DayType { get; set; }

        [MapIgnore]
        public override string Description
        {
            // A day type that is not yet committed is described as missing, the same as null.
            get { return DayType == null || DayType.IsNotCommitted ? Properties.Resources.DayTariffExtension_Description_NoDayType : DayType.Name; }
        }

        public override object Clone()
        {
            var clone = (DayTariffExtension)base.Clone();
            clone.DayType = DayType;
            return clone;
        }

        protected override void CalculatePrice(TariffExtensionBase tariffExtension, BaseTariff tariff, PriceContext context, PriceStack price)
        {
            // Static Equals, so a null DayType matches only a null context day.
            if (!Equals(DayType, context.Day))
            {
                context.StopBranch = true;
                price.Allow = false;
                return;
            }

            // Set before the base computes the price, so a match ends the search among sibling
            // extensions.
            context.StopExtensions = true;
            base.CalculatePrice(tariffExtension, tariff, context, price);
        }
    }

    /// <summary>
    /// Тарифное расширение по интервалу расписания
    /// </summary>
    [MapField("ScheduleId", "Schedule.Id")]
    [MapField("TimingIntervalId", "Interval.Id")]
    public abstract class ScheduleTariffExtension : TariffExtensionBase
    {
        protected ScheduleTariffExtension()
        {
            Type = ExtensionType.Schedule;
            AcceptChanges();
        }

        public abstract Schedule Schedule { get; set; }

        public abstract TimingInterval Interval { get; set; }

        [MapIgnore]
        public override string Description
        {
            get { return Schedule == null || Interval == null ? Properties.Resources.ScheduleTariffExtension_Description_NoSchedule : Schedule.Name + " " + Interval.Description; }
        }

        public override object Clone()
        {
            var clone = (ScheduleTariffExtension)base.Clone();
            clone.Schedule = Schedule;
            clone.Interval = Interval;
            return clone;
        }

        protected override void CalculatePrice(TariffExtensionBase tariffExtension, BaseTariff tariff, PriceContext context, PriceStack price)
        {
            // Minutes since midnight, e.g. 13:45 gives 825. They are checked against the half-open
            // range from Start to End, so with 540 and 720, 12:00 (720) falls outside.
            var minutes = (int)context.Time.TimeOfDay.TotalMinutes;
            if (Interval == null || minutes < Interval.Start || minutes >= Interval.End)
            {
                context.StopBranch = true;
                price.Allow = false;
                return;
            }

            context.StopExtensions = true;
            base.CalculatePrice(tariffExtension, tariff, context, price);
            // Entries the base left without an interval are tagged with this one, on both the
            // entry and its price item, so the result shows which interval priced them.
            foreach (var d in price.Details.Where(d => d.Interval == null))
            {
                d.Interval = Interval;
                d.PriceItem.TimingInterval = Interval;
            }
        }
    }
}
