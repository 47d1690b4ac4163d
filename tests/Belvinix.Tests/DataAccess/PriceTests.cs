/*
 * Builds a goods category, a currency, two day types and a base tariff with one extension per day
 * type, then asks PriceManager for the price on the weekend day type. The result must come from
 * the weekend extension alone: its permission, its amount and its overdraft.
 */
using System;
using System.Collections.Generic;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Tariffs;
using Xunit;

namespace Belvinix.Tests.DataAccess
{
    [Collection("DataAccess")]
    public class PriceTests
    {
        public PriceTests()
        {
            AccessDb.Init();
        }

        [Fact]
        public void PriceAndCreditOfGoodFromItsTariffForTheDayType()
        {
            var good = Stock.CreateInstance<CountGoodCategory>();
            good.Name = "Шоколад";
            CountGoodCategoryAccessor.CreateInstance().Insert(good);
            var rouble = Stock.CreateInstance<Currency>();
            rouble.Name = "Рубль";
            CurrencyAccessor.CreateInstance().Insert(rouble);
            var weekday = Stock.CreateInstance<DayType>();
            weekday.Name = "Будний";
            var weekend = Stock.CreateInstance<DayType>();
            weekend.Name = "Выходной";
            DayTypeAccessor.CreateInstance().Insert(weekday);
            DayTypeAccessor.CreateInstance().Insert(weekend);

            var tariff = Stock.CreateInstance<BaseTariff>();
            tariff.Good = good;
            tariff.PayRight = rouble;
            // DayExtension adds one extension per day type in list order, so Extension[0] belongs
            // to the weekday and Extension[1] to the weekend.
            TariffExtensionBuilder.DayExtension(tariff, new List<DayType> { weekday, weekend });
            tariff.Extension[0].Allow = tariff.Extension[1].Allow = true;
            tariff.Extension[0].Amount = 150m;
            tariff.Extension[1].Amount = 200m;
            tariff.Extension[1].Overdraft = 50m;
            BaseTariffAccessor.CreateInstance().Insert(tariff);

            var now = DateTime.Now;
            // Passing the weekend day type should select Extension[1], giving 200 with an
            // overdraft of 50 rather than the weekday's 150.
            var context = PriceManager.Instance.InitPriceContext(good, rouble, weekend, 1, now, now, now, null);
            var price = PriceManager.Instance.Calculate(context);

            Assert.True(price.Allow);
            Assert.Equal(200m, price.Amount);
            Assert.Equal(50m, price.Overdraft);
        }
    }
}
