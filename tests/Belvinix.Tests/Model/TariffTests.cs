/*
 * Checks how BaseTariff.Calculate prices a PriceContext through the extensions collected in
 * tariff.Extension. The cases cover day types, client tag thresholds, and schedule intervals over
 * a time period. The price carries Allow, Amount, Count and per-interval Details. A last test
 * checks how a Calendar maps dates to day types. Day and DayType are small builders: an allowed
 * day-type extension with an amount, and a day type with a set id.
 */
using System;
using System.Linq;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Reflection;
using Xunit;

namespace Belvinix.Tests.Model
{
    [Collection("Model")]
    public class TariffTests
    {
        static DayTariffExtension Day(DayType day, decimal amount)
        {
            var ext = TypeAccessor<DayTariffExtension>.CreateInstance();
            ext.DayType = day;
            ext.Allow = true;
            ext.Amount = amount;
            return ext;
        }

        static DayType DayType(int id, string name)
        {
            var day = Stock.CreateInstance<DayType>();
            day.Id = id;
            day.Name = name;
            return day;
        }

        [Theory]
        [InlineData(1, true, 500)]
        [InlineData(2, true, 800)]
        [InlineData(3, false, 0)]
        public void DayTariff_PriceOfTheContextsDayType(int day, bool allow, int amount)
        {
            // Weekdays cost 500 and weekends 800. The context's day type is a new object, so it is
            // matched by id: ids 1 and 2 find their prices, while id 3 has no extension and gives
            // a refused price of 0.
            var tariff = Stock.CreateInstance<BaseTariff>();
            tariff.Extension.Add(Day(DayType(1, "Будний"), 500));
            tariff.Extension.Add(Day(DayType(2, "Выходной"), 800));

            var time = new DateTime(2026, 12, 19, 10, 0, 0);
            var context = TypeAccessor.CreateInstanceEx<PriceContext>();
            context.From = context.To = context.Time = time;
            context.Day = DayType(day, "");

            var price = tariff.Calculate(context);
            Assert.Equal(allow, price.Allow);
            Assert.Equal(amount, price.Amount);
        }

        [Theory]
        [InlineData(3, 100)]
        [InlineData(7, 80)]
        [InlineData(12, 60)]
        public void TagTariff_LargestThresholdNotAboveTheClientsTag(int tagAmount, int amount)
        {
            var tag = Stock.CreateInstance<Tag>();
            tag.Id = 5;
            var tariff = Stock.CreateInstance<BaseTariff>();
            // Thresholds 0, 5 and 10 on tag 5 cost 100, 80 and 60. A tag amount of 3 falls under
            // 0, 7 under 5, and 12 under 10, so the largest threshold not above the amount wins.
            foreach (var threshold in new[] { Tuple.Create(0, 100m), Tuple.Create(5, 80m), Tuple.Create(10, 60m) })
            {
                var ext = AccountTagTariffExtension.CreateInstance();
                ext.Tag = tag;
                ext.Number = threshold.Item1;
                ext.Allow = true;
                ext.Amount = threshold.Item2;
                tariff.Extension.Add(ext);
            }

            var context = new PriceContext();
            var clientTag = new AccountTagDataObject(tag, tagAmount);
            context.Tags.Add(clientTag);

            var price = tariff.Calculate(context);
            Assert.True(price.Allow);
            Assert.Equal(amount, price.Amount);

            context.Tags.Clear();
            // With no tag on the context, no extension applies and the price is refused.
            Assert.False(tariff.Calculate(context).Allow);
        }

        /// <summary>
        /// A time price (count 0 over a period) on a schedule of two intervals: night to 10:00 at 100 a step of 60 minutes
        /// (5 minutes over a step are let go), day at 80 a step of 30 minutes up to 160 at most. The minutes from From plus
        /// the shift (the span passes paid) to To are priced in the interval each falls in, one line per interval; a
        /// period the shift covers whole costs nothing.
        /// </summary>
        [Theory]
        [InlineData(9 * 60, 10 * 60 + 50, 0, 260, 110)]
        [InlineData(9 * 60, 11 * 60 + 30, 30, 260, 120)]
        [InlineData(8 * 60, 9 * 60 + 4, 0, 100, 64)]
        [InlineData(9 * 60, 9 * 60 + 30, 30, 0, null)]
        public void ScheduleTariff_PricesTheMinutesOfThePeriodByTheStepsOfEachInterval(int from, int to, int shift, int amount, int? minutes)
        {
            var schedule = Stock.CreateInstance<Schedule>();
            schedule.TimingIntervals.Append(10 * 60, 60, 5);
            schedule.TimingIntervals.Append(14 * 60, 30, 0);
            var tariff = Stock.CreateInstance<BaseTariff>();
            foreach (var interval in new[] { Tuple.Create(0, 100m), Tuple.Create(1, 80m) })
            {
                var ext = TypeAccessor<ScheduleTariffExtension>.CreateInstance();
                ext.Interval = schedule.TimingIntervals[interval.Item1];
                ext.Allow = true;
                ext.Amount = interval.Item2;
                // Max 0 leaves the night interval uncapped, as far as these rows show; the day
                // interval stops at 160.
                ext.Max = interval.Item1 == 1 ? 160m : 0m;
                tariff.Extension.Add(ext);
            }

            var day = new DateTime(2026, 12, 19);
            var context = TypeAccessor.CreateInstanceEx<PriceContext>();
            context.Count = 0;
            context.Calendar = Stock.CreateInstance<Calendar>();
            context.From = context.Time = day.AddMinutes(from);
            context.To = day.AddMinutes(to);
            context.FromShift = TimeSpan.FromMinutes(shift);

            // Worked first row: 9:00 to 10:00 is one night step at 100, and 10:00 to 10:50 is 50
            // minutes, two 30-minute day steps at 80, within the cap of 160. That makes 260 for
            // 110 minutes. With a 30-minute shift from 9:00 to 11:30, night has 30 minutes (one
            // step, 100) and day 90 (240, capped to 160). From 8:00 to 9:04, the 4 minutes over
            // the step are within the 5 let go, so the price is 100.
            var price = tariff.Calculate(context);
            Assert.True(price.Allow);
            Assert.Equal(amount, price.Amount);
            if (minutes != null)
                Assert.Equal(minutes, (int)price.Count);
            // The detail lines always add up to the total.
            Assert.Equal(price.Amount, price.Details.Sum(d => d.Amount));
            // Only the row with no shift that crosses 10:00 has known detail counts: 60 night
            // minutes, then 50 day minutes.
            if (shift == 0 && to > 10 * 60)
                Assert.Equal(new[] { 60m, 50m }, price.Details.Select(d => d.Count));
        }

        [Fact]
        public void Calendar_DayTypeOfADateInsideItsPeriod()
        {
            // Only 31 December has a day type. A late hour on that date still matches. A date
            // inside the period with no entry gives null, and so does a date past End.
            var calendar = Stock.CreateInstance<Calendar>();
            calendar.Start = new DateTime(2026, 12, 1);
            calendar.End = new DateTime(2026, 12, 31);
            var holiday = DayType(7, "Праздник");
            var day = Stock.CreateInstance<CalendarDay>();
            day.Date = new DateTime(2026, 12, 31);
            day.DayType = holiday;
            calendar.Days.Add(day);

            Assert.Same(holiday, calendar.GetDayType(new DateTime(2026, 12, 31, 23, 0, 0)));
            Assert.Null(calendar.GetDayType(new DateTime(2026, 12, 30)));
            Assert.Null(calendar.GetDayType(new DateTime(2027, 1, 1)));
        }
    }
}
