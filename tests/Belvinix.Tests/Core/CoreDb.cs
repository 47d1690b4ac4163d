using System;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Tests.DataAccess;
using Belvinix.Tests.Model;
using Xunit;

namespace Belvinix.Tests.Core
{
    /// <summary>The core's jobs share the database and the core's static state: they run one by one.</summary>
    [CollectionDefinition("Core")]
    public class CoreCollection
    {
    }

    /// <summary>Service points, goods and clients prepared through the project's own accessors and seller.</summary>
    public static class CoreDb
    {
        static CoreDb()
        {
            AccessDb.Init();
        }

        /// <summary>The main currency (the point's and the clients' money): the first one stored, else a new one.</summary>
        public static Currency Currency
        {
            get { return AdminDb.Currency(); }
        }

        /// <summary>A tariff of the good paid with money (or the pay mean given), one price for the calendar's day type.</summary>
        public static BaseTariff Tariff(Stock good, decimal amount, PayMean payRight = null)
        {
            var tariff = Stock.CreateInstance<BaseTariff>();
            tariff.Good = good;
            tariff.PayRight = payRight ?? Currency;
            var ext = TypeAccessor<DayTariffExtension>.CreateInstance();
            ext.DayType = AdminDb.Today();
            ext.Allow = true;
            ext.Amount = amount;
            tariff.Extension.Add(ext);
            BaseTariffAccessor.CreateInstance().Insert(tariff);
            return tariff;
        }

        /// <summary>A new category (good, pay mean, zone) stored as the data access layer stores it.</summary>
        public static T Save<T>(T category) where T : Stock
        {
            using (var db = ModelDb.Open())
                return ModelDb.Insert(db, category);
        }

        public static T Category<T>(string name) where T : Category
        {
            var category = Stock.CreateInstance<T>();
            category.Name = name;
            return Save(category);
        }

        /// <summary>An organisation account with a service point that serves the goods given.</summary>
        public static T Point<T, TA>(ServicePointAccessor<T, TA> accessor, string name, params Category[] goods)
            where T : ServicePoint where TA : DataAccess<T, TA>
        {
            var sa = SuperAccount.CreateInstance();
            sa.Name = name;
            sa.Type = SuperAccountType.Organization;
            SuperAccountAccessor.CreateInstance().Insert(sa);
            var sp = Stock.CreateInstance<T>();
            sp.Name = name;
            sp.SuperAccount = sa;
            var rental = sp as ProcatService;
            if (rental != null)
                rental.Code = AccessDb.NewCode();
            accessor.Insert(sp);
            foreach (var good in goods)
                foreach (var stock in AccountStock.CreateInstances(good))
                    sp.AccountStocks.Add(stock);
            accessor.Update(sp);
            return accessor.SelectByKey(sp.Id);
        }

        /// <summary>An hour's session of an activity selling the good, on a place of one, from the time given.</summary>
        public static ActivitySchedule Session(Category good, string name, DateTime from)
        {
            var place = Stock.CreateInstance<Place>();
            place.Name = name;
            place.Quantity = 1;
            PlaceAccessor.CreateInstance().Insert(place);
            var activity = Stock.CreateInstance<Activity>();
            activity.Name = name;
            activity.Good = good;
            ActivityAccessor.CreateInstance().Insert(activity);
            var session = Stock.CreateInstance<ActivitySchedule>();
            session.Activity = activity;
            session.Place = place;
            session.From = from;
            session.To = from.AddHours(1);
            ActivityScheduleAccessor.CreateInstance().Insert(session);
            return session;
        }

        /// <summary>A client with a card given out at the point (as a turnstile registers one) and money put on deposit there.</summary>
        public static SuperAccount Client(ServicePoint sp, CardMediaType mediaType, string code, decimal money)
        {
            var card = Card.CreateInstance(code);
            card.MediaType = mediaType;
            card.Owner = sp.SuperAccount;
            CardAccessor.CreateInstance().Insert(card);
            var client = SuperAccount.CreateInstance();
            client.Type = SuperAccountType.Physical;
            client.Name = "Клиент " + code;
            SuperAccountAccessor.CreateInstance().Insert(client);
            var seller = new SellActionsControllerBase();
            seller.GiveCard(card, sp, client);
            if (money > 0)
                seller.SellMoney(money, sp, client);
            return SuperAccountAccessor.CreateInstance().GetClient(code);
        }
    }
}
