/*
 * Takes a booked rink session through the cash desk and the turnstile against the test database,
 * checking the client's stocks and deposit after each step. The constructor builds a rink good
 * with a 250 tariff, a desk serving money and the rink, and a session two hours ahead on a place
 * of quantity one. xUnit builds a new instance for each test, so every test gets its own rink,
 * desk and session. Client gives out a fresh card with 1000 on deposit, Book asks the booking
 * controller for the constructor's session, the seller sells or returns the result, and Reload
 * reads the client back before the asserts.
 */
using System;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Tests.DataAccess;
using ALVITIA.Common.Log;
using Xunit;

namespace Belvinix.Tests.Core
{
    using CashDesk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;

    /// <summary>A booked session at the cash desk: BookingTransferController's pre-decision, then the seller's sale and return.</summary>
    [Collection("Core")]
    public class BookingTests
    {
        readonly FacilityType _rink;
        readonly CashDesk _desk;
        readonly Place _place;
        readonly ActivitySchedule _session;
        readonly BookingTransferController _bookings = new BookingTransferController();
        readonly SellActionsControllerBase _seller = new SellActionsControllerBase();

        public BookingTests()
        {
            // Each sold booking is expected to carry this tariff's 250, and a return gives the
            // same 250 back.
            var rink = _rink = CoreDb.Category<FacilityType>("Каток");
            CoreDb.Tariff(rink, 250m);
            _desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса катка", CoreDb.Currency, rink);
            // The session starts two hours ahead, so it has not begun yet. Its place has quantity
            // 1, which the double-booking and freeing tests rely on.
            _session = CoreDb.Session(rink, "Каток", DateTime.Now.AddHours(2));
            _place = _session.Place;
        }

        SuperAccount Client()
        {
            // Each call makes a new card media category and a new code, so no two clients share a
            // card.
            return CoreDb.Client(_desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 1000m);
        }

        ActivityBookingInfoResult Book(SuperAccount client)
        {
            // Always books the constructor's session on its own place, with 1 passed as the count.
            return _bookings.PreDecideBookingSell(client, _session, DateTime.Now, _place, 1, CoreDb.Currency);
        }

        static SuperAccount Reload(SuperAccount client)
        {
            // Reads the client again by Id, so the asserts see the stocks and money stored by the
            // seller and not the object handed to it.
            return SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
        }

        [Fact]
        public void BookingIsSoldForCashAndReturnedToTheDeposit()
        {
            var client = Client();

            _seller.SellBooking(Book(client), _desk, client, DateTime.Now);
            client = Reload(client);
            var booking = client.AccountStocks.OfType<BookingAccountStock>().Single();
            // The booking stock holds the tariff's 250 while the deposit stays at 1000.
            Assert.Equal(250m, booking.Amount);
            Assert.Equal(_session.Id, booking.ActivityBookingInfo.ActivitySchedule.Id);
            Assert.Equal(1000m, client.Money.Amount);

            _seller.Return(client, _desk, booking, 0, false);
            client = Reload(client);
            Assert.Equal(0m, client.AccountStocks.OfType<BookingAccountStock>().Single().Amount);
            // The return puts the booking's 250 on the deposit: 1000 + 250 = 1250, and the booking
            // stock drops to 0.
            Assert.Equal(1250m, client.Money.Amount);
        }

        /// <summary>A turnstile asked to let a booking through where the client has none: the booking contract refuses with its own exception and texts.</summary>
        [Fact]
        public void TurnstileWithoutABookingIsRefusedByTheContract()
        {
            // Every booking argument is null or zero, so there is no booking for the controller to
            // find.
            var error = Assert.Throws<TerminateException>(() =>
                _bookings.DecideSellFacilityForBooking(new TransactionStack(), _desk, DateTime.Now, false, null, 0, 0, 0, null));

            Assert.Equal("Не найдено брони для оплаты", error.Message);
            Assert.Equal("Не найдено брони", error.DisplayMessage);
        }

        /// <summary>
        /// A booking sold at the desk for a session under way lets its client through the rink's turnstile: the pass is
        /// paid by the booking, the deposit is left alone.
        /// </summary>
        [Fact]
        public void SoldBookingIsTakenAtTheTurnstile()
        {
            // The session started ten minutes ago and lasts an hour, so it is under way when the
            // client passes.
            var session = CoreDb.Session(_rink, "Массовое катание", DateTime.Now.AddMinutes(-10));
            var client = Client();
            _seller.SellBooking(_bookings.PreDecideBookingSell(client, session, DateTime.Now, session.Place, 1, CoreDb.Currency), _desk, client, DateTime.Now);
            var turnstile = new PassController(new SimpleLogger(), false);
            // The checkpoint serves the rink and is set as the controller's service point before
            // any pass.
            turnstile.SetServicePoint(CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет катка", CoreDb.Currency, _rink).Id);
            var reader = Reader.CreateInstance();
            // The reader names this session's rink, activity and place, so the pass can be matched
            // to the sold booking.
            reader.FacilityId = _rink.Id;
            reader.ActivityId = session.Activity.Id;
            reader.ActivityPlaceId = session.Place.Id;

            Assert.True(PassTests.Pass(turnstile, reader, Reload(client).FindFirst<Card>().Code, DateTime.Now));
            client = Reload(client);
            Assert.Equal(0m, client.AccountStocks.OfType<BookingAccountStock>().Single().Amount);
            // The pass used up the booking, leaving its amount at 0, and the deposit is still
            // 1000.
            Assert.Equal(1000m, client.Money.Amount);
        }

        /// <summary>A returned booking frees its place: the place of one is booked again.</summary>
        [Fact]
        public void ReturnedBookingFreesItsPlace()
        {
            var client = Client();
            _seller.SellBooking(Book(client), _desk, client, DateTime.Now);
            client = Reload(client);
            _seller.Return(client, _desk, client.AccountStocks.OfType<BookingAccountStock>().Single(), 0, false);

            // A new client books the same place of quantity 1. This succeeds only because the
            // return freed it.
            Assert.True(Book(Client()).IsSuceeded);
        }

        /// <summary>A session of the activity on the place given, from the time given for an hour.</summary>
        ActivitySchedule Session(Place place, DateTime from)
        {
            // Uses the constructor's activity on any place, so tests can place sessions against
            // the booked one.
            var session = Stock.CreateInstance<ActivitySchedule>();
            session.Activity = _session.Activity;
            session.Place = place;
            session.From = from;
            session.To = from.AddHours(1);
            ActivityScheduleAccessor.CreateInstance().Insert(session);
            return session;
        }

        /// <summary>The free places of a session (ActivityScheduleHelper): a booked session that starts as this one ends takes none of its places.</summary>
        [Fact]
        public void BookingOfTheNextSessionLeavesThePlaceFree()
        {
            var client = Client();
            _seller.SellBooking(Book(client), _desk, client, DateTime.Now);

            // Let T be the start of the booked session, which runs from T to T+1h. A session from
            // T-1h ends exactly at T and leaves the place free. A session from T-30min overlaps by
            // half an hour and finds no free place.
            Assert.True(ActivityScheduleHelper.ContainsFreePlaces(Session(_place, _session.From.AddHours(-1))));
            Assert.False(ActivityScheduleHelper.ContainsFreePlaces(Session(_place, _session.From.AddMinutes(-30))));
        }

        /// <summary>The free places of a session: a place without room (quantity 0) is not free, however deep in the tree.</summary>
        [Fact]
        public void PlaceWithoutRoomIsNotFreeAtAnyDepth()
        {
            var places = PlaceAccessor.CreateInstance();
            var hall = Stock.CreateInstance<Place>();
            hall.Name = "Зал";
            hall.Quantity = 1;
            places.Insert(hall);
            var row = Stock.CreateInstance<Place>();
            row.Name = "Ряд";
            row.Quantity = 1;
            hall.AddChild(row);
            places.Insert(row);
            var aisle = Stock.CreateInstance<Place>();
            aisle.Name = "Проход";
            // Unlike the hall and the row, the aisle's Quantity is never set.
            row.AddChild(aisle);
            places.Insert(aisle);

            // The session starts five hours ahead, clear of the constructor's session. Only the
            // place ids are compared.
            var free = ActivityScheduleHelper.GetFreePlacesForSchedule(Session(hall, DateTime.Now.AddHours(5))).Select(p => p.Id).ToList();

            Assert.Contains(row.Id, free);
            Assert.DoesNotContain(aisle.Id, free);
        }

        [Fact]
        public void PlaceOfOneIsNotBookedTwice()
        {
            var first = Client();
            _seller.SellBooking(Book(first), _desk, first, DateTime.Now);

            // The place has quantity 1 and the first client already holds it.
            var second = Book(Client());

            Assert.False(second.IsSuceeded);
            Assert.Contains(_place.Name, second.Message);
        }
    }
}
