using System;
using Belvinix.Common;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Tests.DataAccess
{
    /// <summary>What the administration sets up before a desk can sell, written through the accessors.</summary>
    public static class AdminDb
    {
        /// <summary>The default currency (the first one stored); "Рубль" is stored where there is none.</summary>
        public static Currency Currency()
        {
            AccessDb.Init();
            if (SkiObjectsHelper.Currency == null)
            {
                var currency = Stock.CreateInstance<Currency>();
                currency.Name = "Рубль";
                CurrencyAccessor.CreateInstance().Insert(currency);
            }
            return SkiObjectsHelper.Currency;
        }

        /// <summary>Today's day type in the tariffs calendar; where no calendar covers today, a day type and a calendar of it around today are stored.</summary>
        public static DayType Today()
        {
            AccessDb.Init();
            var day = SkiObjectsHelper.DayTypeByDate(DateTime.Now);
            if (day != null)
                return day;
            day = Stock.CreateInstance<DayType>();
            day.Name = "Будний";
            DayTypeAccessor.CreateInstance().Insert(day);
            var calendar = Stock.CreateInstance<Calendar>();
            calendar.Name = "Сезон";
            calendar.Start = DateTime.Today.AddDays(-30);
            calendar.End = DateTime.Today.AddDays(30);
            CalendarAccessor.CreateInstance().Insert(calendar, day);
            SkiObjectsHelper.ResetCalendar();
            return day;
        }

        /// <summary>An organisation's cash desk with its money stock in the default currency, a calendar covering today (the desk as inserted, before its other stocks).</summary>
        public static Belvinix.Core.Data.Model.ServicePoints.CashDesk CashDesk(string organisation, string name)
        {
            var currency = Currency();
            Today();
            var org = Stock.CreateInstance<SuperAccount>();
            org.Type = SuperAccountType.Organization;
            org.Name = organisation;
            SuperAccountAccessor.CreateInstance().Insert(org);
            var desk = Belvinix.Core.Data.Model.ServicePoints.CashDesk.CreateInstance();
            desk.Name = name + " " + AccessDb.NewCode();
            desk.SuperAccount = org;
            var deskAccessor = CashDeskAccessor.CreateInstance();
            deskAccessor.Insert(desk);
            deskAccessor.InsertDetail(desk, Money.Create(0, currency));
            return desk;
        }

        /// <summary>A tariff of the good paid in the default currency (or the pay mean given): one price, allowed.</summary>
        public static void Tariff(Category good, decimal amount, PayMean payRight = null)
        {
            var tariff = Stock.CreateInstance<BaseTariff>();
            tariff.Good = good;
            tariff.PayRight = payRight ?? Currency();
            tariff.Extension.Allow = true;
            tariff.Extension.Amount = amount;
            BaseTariffAccessor.CreateInstance().Insert(tariff);
        }

        /// <summary>A card media type handed out against a pledge, codes read from the card.</summary>
        public static CardMediaType PledgeMedia(string name)
        {
            var media = Stock.CreateInstance<CardMediaType>();
            media.Name = name;
            media.SellAction = CardSellAction.Pledge;
            media.CodeEmitType = CodeEmit.Read;
            CardMediaTypeAccessor.CreateInstance().Insert(media);
            return media;
        }
    }
}
