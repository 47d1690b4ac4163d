using System;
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
            Assert.False(tariff.Calculate(context).Allow);
        }

        [Fact]
        public void Calendar_DayTypeOfADateInsideItsPeriod()
        {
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
