using System;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Tests.DataAccess;
using Xunit;

namespace Belvinix.Tests.Core
{
    using CashDesk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;

    /// <summary>A booked session at the cash desk: BookingTransferController's pre-decision, then the seller's sale and return.</summary>
    [Collection("Core")]
    public class BookingTests
    {
        readonly CashDesk _desk;
        readonly Place _place;
        readonly ActivitySchedule _session;
        readonly BookingTransferController _bookings = new BookingTransferController();
        readonly SellActionsControllerBase _seller = new SellActionsControllerBase();

        public BookingTests()
        {
            var rink = CoreDb.Category<FacilityType>("Каток");
            CoreDb.Tariff(rink, 250m);
            _desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса катка", CoreDb.Currency, rink);
            _place = Stock.CreateInstance<Place>();
            _place.Name = "Каток";
            _place.Quantity = 1;
            PlaceAccessor.CreateInstance().Insert(_place);
            var activity = Stock.CreateInstance<Activity>();
            activity.Name = "Массовое катание";
            activity.Good = rink;
            ActivityAccessor.CreateInstance().Insert(activity);
            _session = Stock.CreateInstance<ActivitySchedule>();
            _session.Activity = activity;
            _session.Place = _place;
            _session.From = DateTime.Now.AddHours(2);
            _session.To = DateTime.Now.AddHours(3);
            ActivityScheduleAccessor.CreateInstance().Insert(_session);
        }

        SuperAccount Client()
        {
            return CoreDb.Client(_desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 1000m);
        }

        ActivityBookingInfoResult Book(SuperAccount client)
        {
            return _bookings.PreDecideBookingSell(client, _session, DateTime.Now, _place, 1, CoreDb.Currency);
        }

        static SuperAccount Reload(SuperAccount client)
        {
            return SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
        }

        [Fact]
        public void BookingIsSoldForCashAndReturnedToTheDeposit()
        {
            var client = Client();

            _seller.SellBooking(Book(client), _desk, client, DateTime.Now);
            client = Reload(client);
            var booking = client.AccountStocks.OfType<BookingAccountStock>().Single();
            Assert.Equal(250m, booking.Amount);
            Assert.Equal(_session.Id, booking.ActivityBookingInfo.ActivitySchedule.Id);
            Assert.Equal(1000m, client.Money.Amount);

            _seller.Return(client, _desk, booking, 0, false);
            client = Reload(client);
            Assert.Equal(0m, client.AccountStocks.OfType<BookingAccountStock>().Single().Amount);
            Assert.Equal(1250m, client.Money.Amount);
        }

        /// <summary>A turnstile asked to let a booking through where the client has none: the booking contract refuses with its own exception and texts.</summary>
        [Fact]
        public void TurnstileWithoutABookingIsRefusedByTheContract()
        {
            var error = Assert.Throws<TerminateException>(() =>
                _bookings.DecideSellFacilityForBooking(new TransactionStack(), _desk, DateTime.Now, false, null, 0, 0, 0, null));

            Assert.Equal("Не найдено брони для оплаты", error.Message);
            Assert.Equal("Не найдено брони", error.DisplayMessage);
        }

        [Fact]
        public void PlaceOfOneIsNotBookedTwice()
        {
            var first = Client();
            _seller.SellBooking(Book(first), _desk, first, DateTime.Now);

            var second = Book(Client());

            Assert.False(second.IsSuceeded);
            Assert.Contains(_place.Name, second.Message);
        }
    }
}
