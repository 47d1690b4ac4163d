using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Helpers;
using Belvinix.Tests.DataAccess;
using ALVITIA.Common.Log;
using BLToolkit.Reflection;
using DordaRex;
using DordaRex.Hardware;
using Xunit;

namespace Belvinix.Tests.Core
{
    /// <summary>The turnstile of a paid zone: PassController as the turnstile host drives it (context, then Begin and End).</summary>
    [Collection("Core")]
    public class PassTests
    {
        readonly PaidZone _zone;
        readonly FacilityType _lift;
        readonly Checkpoint _turnstile;
        readonly PassController _controller;

        public PassTests()
        {
            _zone = Stock.CreateInstance<PaidZone>();
            _zone.Name = "Бассейн";
            _zone.ExpectedTimeInZoneMinutes = 60;
            CoreDb.Save(_zone);
            CoreDb.Tariff(_zone, 100m);
            _lift = CoreDb.Category<FacilityType>("Подъёмник");
            CoreDb.Tariff(_lift, 50m);
            _turnstile = CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет", CoreDb.Currency, _zone, _lift);
            _controller = new PassController(new SimpleLogger(), false);
            _controller.SetServicePoint(_turnstile.Id);
        }

        string Client(decimal money)
        {
            var code = AccessDb.NewCode();
            CoreDb.Client(_turnstile, CoreDb.Category<CardMediaType>("Карта"), code, money);
            return code;
        }

        /// <summary>One walk through the reader: the pass context, Begin, and End when Begin let the client through.</summary>
        bool Pass(string card, EntryType direction, DateTime time, Category facility = null)
        {
            var reader = Reader.CreateInstance();
            reader.FacilityId = (facility ?? _zone).Id;
            reader.Entry = direction;
            return Pass(_controller, reader, card, time);
        }

        /// <summary>One walk through the reader given, at the turnstile the controller serves.</summary>
        internal static bool Pass(PassController controller, Reader reader, string card, DateTime time)
        {
            var pass = new UnifiedPass(reader, card, time);
            try
            {
                pass.PassContext = controller.GetPassContext(pass);
                pass.CurrAction = UPassAction.Begin;
                controller.TryAccess(pass);
                if (!pass.Accessed)
                    return false;
                pass.CurrAction |= UPassAction.End;
                controller.TryAccess(pass);
                return pass.Accessed;
            }
            catch (PassException)
            {
                return false;
            }
        }

        static decimal Amount<T>(string card) where T : AccountStock
        {
            return SuperAccountAccessor.CreateInstance().GetClient(card).AccountStocks.OfType<T>().Sum(s => s.Amount);
        }

        [Fact]
        public void ClientEntersThePaidZoneAndPaysTheTariffOnTheWayOut()
        {
            var card = Client(500m);

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-30)));
            Assert.Equal(1m, Amount<PaidZoneVisit>(card));
            Assert.Equal(500m, Amount<Money>(card));

            Assert.True(Pass(card, EntryType.Exit, DateTime.Now));
            Assert.Equal(0m, Amount<PaidZoneVisit>(card));
            Assert.Equal(400m, Amount<Money>(card));
            Assert.Equal(30m, Amount<PaidZoneTime>(card));
        }

        /// <summary>The client's reports (ClientTransactionAccessor, functions named after its methods) after a visit of the
        /// zone: the visit, the money paid for it by category and by stock, the visit itself netting to nothing.</summary>
        [Fact]
        public void ClientReportsShowTheZoneVisitAndItsPayment()
        {
            var card = Client(500m);
            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-30)));
            Assert.True(Pass(card, EntryType.Exit, DateTime.Now));
            var client = SuperAccountAccessor.CreateInstance().GetClient(card).Id;
            Func<Belvinix.Core.Data.Access.Reports.Client.ClientTransactionAccessor> reports = Belvinix.Core.Data.Access.Reports.Client.ClientTransactionAccessor.CreateInstance;
            DateTime from = DateTime.Today.AddDays(-1), to = DateTime.Today.AddDays(1);

            var visit = reports().ClientPaidZoneVisit(client, from, to).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(_zone.Id, visit["ZoneId"]);
            Assert.Equal("Бассейн", visit["ZoneName"]);

            var totals = reports().ClientTotals(client, from, to, true).Rows.Cast<System.Data.DataRow>().ToDictionary(r => (StockName)(int)r["StockType"]);
            Assert.Equal(new[] { 500m, 100m, 400m }, new[] { "Income", "Outcome", "Total" }.Select(c => (decimal)totals[StockName.Money][c]));
            Assert.False(totals.ContainsKey(StockName.PaidZoneVisit));
            var visits = reports().ClientTotals(client, from, to, false).Rows.Cast<System.Data.DataRow>().Single(r => (int)r["StockType"] == (int)StockName.PaidZoneVisit);
            Assert.Equal(new[] { 1m, 1m, 0m }, new[] { "Income", "Outcome", "Total" }.Select(c => (decimal)visits[c]));

            var money = reports().ClientTotals_v2(client, from, to, true).Rows.Cast<System.Data.DataRow>().Single(r => (int)r["StockType"] == (int)StockName.Money);
            Assert.Equal(new[] { 400m, 400m }, new[] { money["Total"], money["Amount"] }.Cast<decimal>());
        }

        [Fact]
        public void LiftPassIsPaidFromTheDeposit()
        {
            var card = Client(500m);

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now, _lift));
            Assert.Equal(450m, Amount<Money>(card));
        }

        /// <summary>
        /// A client with a season pass and a count ticket (of a pattern counted from the sale) and money: the lift is paid
        /// with the pass or the ticket, whichever the service procedure names first, and the deposit is left as it was; the
        /// pass runs for its pattern's day.
        /// </summary>
        [Theory]
        [InlineData(PayMeans.Abonement, PayMeans.CountTicket)]
        [InlineData(PayMeans.CountTicket, PayMeans.Abonement)]
        public void LiftIsPaidWithThePassOrTicketTheServiceProcedureNamesFirst(PayMeans first, PayMeans second)
        {
            var abonementType = DayPass();
            var ticketType = Stock.CreateInstance<CountTicketType>();
            ticketType.Name = "Десять подъёмов";
            ticketType.TimePattern = abonementType.TimePattern;
            ticketType.MaxTimes = 10;
            CoreDb.Save(ticketType);
            CoreDb.Tariff(ticketType, 200m);
            CoreDb.Tariff(_lift, 1m, abonementType);
            CoreDb.Tariff(_lift, 1m, ticketType);
            var chairlift = CoreDb.Point(CheckpointAccessor.CreateInstance(), "Кресельный", CoreDb.Currency, _lift, abonementType, ticketType);
            _controller.SetServicePoint(chairlift.Id);
            _controller.SetServiceProcedure(new List<uint> { (uint)first, (uint)second, (uint)PayMeans.Money });
            var card = Client(500m);
            var seller = new SellActionsControllerBase();
            seller.SellAbonement(abonementType, new List<TimingSchedule>(), 10, chairlift, SuperAccountAccessor.CreateInstance().GetClient(card), DateTime.Now);
            seller.SellTicket(ticketType, new List<TimingSchedule>(), chairlift, SuperAccountAccessor.CreateInstance().GetClient(card), DateTime.Now, null);

            var money = Amount<Money>(card);

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now, _lift));
            Assert.Equal(money, Amount<Money>(card));
            Assert.Equal(first == PayMeans.Abonement ? 9m : 10m, Amount<Abonement>(card));
            Assert.Equal(first == PayMeans.CountTicket ? 9m : 10m, Amount<CountTicket>(card));
            Assert.True(SuperAccountAccessor.CreateInstance().GetClient(card).FindFirst<Abonement>().End < DateTime.Now.AddDays(2));
        }

        /// <summary>A season pass type running for a day from its sale, sold for money.</summary>
        static AbonementType DayPass(bool priced = true)
        {
            var day = TypeAccessor<TimePattern.FromSell>.CreateInstance();
            day.Name = "Сутки";
            day.Duration = 24 * 60;
            TimePatternAccessor.CreateInstance().Insert(day);
            var abonementType = AbonementType.CreateInstance();
            abonementType.Name = "Сезонный";
            abonementType.TimePattern = day;
            AbonementTypeAccessor.CreateInstance().Insert(abonementType);
            if (priced)
                CoreDb.Tariff(abonementType, 300m);
            return abonementType;
        }

        /// <summary>
        /// A client with 500 of money and a day pass of 10 sold at the turnstile; the zone is paid with the pass by a
        /// schedule tariff (one interval over the day): 1 a stay, one attendant let in with the client.
        /// </summary>
        string PassHolder()
        {
            var abonementType = DayPass();
            ScheduleTariff(_zone, abonementType, 60, 1m);
            return PassHolder(abonementType, 10);
        }

        /// <summary>A client with 500 of money and a pass of the type given sold at a turnstile of the zone and the type.</summary>
        string PassHolder(AbonementType abonementType, decimal amount)
        {
            var turnstile = CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет абонементов", CoreDb.Currency, _zone, abonementType);
            _controller.SetServicePoint(turnstile.Id);
            var card = Client(500m);
            new SellActionsControllerBase().SellAbonement(abonementType, new List<TimingSchedule>(), amount, turnstile, SuperAccountAccessor.CreateInstance().GetClient(card), DateTime.Now);
            return card;
        }

        /// <summary>A schedule tariff of the good (one interval over the day): the price of a step of the minutes given, an
        /// attendant let in for 1.</summary>
        static void ScheduleTariff(Category good, PayMean payRight, int step, decimal amount)
        {
            var schedule = Stock.CreateInstance<Schedule>();
            schedule.Name = "Весь день";
            schedule.TimingIntervals.Append(24 * 60, step);
            ScheduleAccessor.CreateInstance().Insert(schedule);
            var tariff = Stock.CreateInstance<BaseTariff>();
            tariff.Good = good;
            tariff.PayRight = payRight;
            TariffExtensionBuilder.ScheduleExtension(tariff, schedule);
            tariff.Extension[0].Allow = true;
            tariff.Extension[0].Amount = amount;
            tariff.Extension[0].AttendantAmount = 1m;
            BaseTariffAccessor.CreateInstance().Insert(tariff);
        }

        /// <summary>A zone of a schedule tariff (100 a step of 15 minutes): a stay of two steps costs twice one of one step.</summary>
        [Fact]
        public void ZoneStayOnAScheduleTariffCostsByItsSteps()
        {
            var zone = CoreDb.Category<PaidZone>("Сауна");
            ScheduleTariff(zone, CoreDb.Currency, 15, 100m);
            _controller.SetServicePoint(CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет сауны", CoreDb.Currency, zone).Id);
            var cards = new[] { Client(500m), Client(500m) };

            Assert.True(Pass(cards[0], EntryType.Entry, DateTime.Now.AddMinutes(-10), zone));
            Assert.True(Pass(cards[1], EntryType.Entry, DateTime.Now.AddMinutes(-25), zone));
            Assert.True(Pass(cards[0], EntryType.Exit, DateTime.Now, zone));
            Assert.True(Pass(cards[1], EntryType.Exit, DateTime.Now, zone));

            Assert.Equal(new[] { 400m, 300m }, cards.Select(Amount<Money>));
        }

        /// <summary>
        /// A pass of 2 on the zone's schedule tariff (1 a step of 15 minutes) pays two whole steps of a stay of 40 minutes;
        /// the money pays the rest from where the pass stops by the pass type's money tariff (100 a step, or 100 flat); the
        /// stay's minutes are the pass's and the rest's.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PassPaysItsWholeStepsAndTheMoneyTheRestOfTheStay(bool restBySteps)
        {
            var abonementType = DayPass(false);
            ScheduleTariff(_zone, abonementType, 15, 1m);
            if (restBySteps)
                ScheduleTariff(abonementType, CoreDb.Currency, 15, 100m);
            else
                CoreDb.Tariff(abonementType, 100m);
            var card = PassHolder(abonementType, 2);

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-40)));
            Assert.True(Pass(card, EntryType.Exit, DateTime.Now));

            Assert.Equal(0m, Amount<Abonement>(card));
            Assert.Equal(400m, Amount<Money>(card));
            Assert.Equal(40m, Amount<PaidZoneTime>(card));
        }

        /// <summary>
        /// The pass holder and the attendant the zone's pass tariff lets in with the holder go in and out; the stay is paid
        /// from the pass, the deposit is left as it was.
        /// </summary>
        [Fact]
        public void PassPaysTheZoneStayAndTheAttendantGoesInWithTheHolder()
        {
            var card = PassHolder();

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-30)));
            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-29)));
            Assert.Equal(2m, Amount<PaidZoneVisit>(card));
            Assert.True(Pass(card, EntryType.Exit, DateTime.Now.AddMinutes(-1)));
            Assert.True(Pass(card, EntryType.Exit, DateTime.Now));
            Assert.Equal(0m, Amount<PaidZoneVisit>(card));
            Assert.Equal(500m, Amount<Money>(card));
            Assert.Equal(9m, Amount<Abonement>(card));
        }

        /// <summary>The pass holder's information (as a display shows it): the zone's price for an hour is paid from the pass,
        /// and the zone is listed with what the pass leaves.</summary>
        [Fact]
        public void PassHoldersInformationShowsTheZonePaidFromThePass()
        {
            var client = SuperAccountAccessor.CreateInstance().GetClient(PassHolder());
            TimableView view;

            Assert.Equal(0m, InfoHelper.GetPrice(client, _zone, DateTime.Now, DateTime.Now.AddHours(1), out view));
            Assert.Equal(new[] { 1m, 9m }, new[] { view.AbonementPayed, view.AmountLeft });
            Assert.Equal(10m, InfoHelper.GetTimableViews(client, DateTime.Now, 60).Single(v => v.CategoryId == _zone.Id).AmountLeft);
        }

        /// <summary>A pass holder in the zone sees it listed once: the stay with what the pass leaves, no look-ahead row beside it.</summary>
        [Fact]
        public void PassHolderInTheZoneSeesItListedOnce()
        {
            var card = PassHolder();
            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-30)));

            var view = InfoHelper.GetTimableViews(SuperAccountAccessor.CreateInstance().GetClient(card), DateTime.Now, 60).Single(v => v.CategoryId == _zone.Id);
            Assert.Equal(new[] { 1m, 9m }, new[] { view.AbonementPayed, view.AmountLeft });
        }

        /// <summary>
        /// A place-booking reader of the zone (its activity and place set) lets in the client whose booking for the session
        /// was sold at the desk: the entry is paid by the booking, and the client is in the zone.
        /// </summary>
        [Fact]
        public void BookingReaderLetsInTheClientWithASoldBooking()
        {
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса бассейна", CoreDb.Currency, _zone);
            var session = CoreDb.Session(_zone, "Плавание", DateTime.Now.AddMinutes(-10));
            var card = AccessDb.NewCode();
            var client = CoreDb.Client(desk, CoreDb.Category<CardMediaType>("Карта"), card, 1000m);
            new SellActionsControllerBase().SellBooking(new BookingTransferController().PreDecideBookingSell(client, session, DateTime.Now, session.Place, 1, CoreDb.Currency), desk, client, DateTime.Now);
            var reader = Reader.CreateInstance();
            reader.FacilityId = _zone.Id;
            reader.Entry = EntryType.Entry;
            reader.ActivityId = session.Activity.Id;
            reader.ActivityPlaceId = session.Place.Id;

            Assert.True(Pass(_controller, reader, card, DateTime.Now));
            Assert.Equal(1m, Amount<PaidZoneVisit>(card));
            Assert.Equal(0m, Amount<BookingAccountStock>(card));
        }

        [Fact]
        public void TimeStopReaderPausesTheClientsTimeFromEntryToExit()
        {
            var card = Client(500m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(card).Id;
            var from = DateTime.Now.AddMinutes(-20);

            Assert.True(TimeStop(card, EntryType.Entry, from));
            Assert.NotNull(SuperAccountTimeStopController.GetOpen(client, BookingScope.Local, StockName.PaidZone, _zone.Id));
            Assert.True(TimeStop(card, EntryType.Exit, from.AddMinutes(15)));

            var stop = SuperAccountTimeStopController.GetAll(client, from.AddMinutes(-1), DateTime.Now, StockName.PaidZone, _zone.Id).Single();
            Assert.Equal(15, (stop.To.Value - stop.From).TotalMinutes, 0);
        }

        /// <summary>A stay of 38 minutes on a schedule tariff (90 a step of 15 minutes) paused for 15 is paid and counted for 23.</summary>
        [Fact]
        public void TimeStopIsTakenOffTheZoneStay()
        {
            var zone = CoreDb.Category<PaidZone>("Сауна");
            ScheduleTariff(zone, CoreDb.Currency, 15, 90m);
            _controller.SetServicePoint(CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет сауны", CoreDb.Currency, zone).Id);
            var card = Client(500m);

            Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-38), zone));
            Assert.True(TimeStop(card, EntryType.Entry, DateTime.Now.AddMinutes(-30), zone));
            Assert.True(TimeStop(card, EntryType.Exit, DateTime.Now.AddMinutes(-15), zone));
            Assert.True(Pass(card, EntryType.Exit, DateTime.Now, zone));

            Assert.Equal(320m, Amount<Money>(card));
            Assert.Equal(23m, Amount<PaidZoneTime>(card));
        }

        bool TimeStop(string card, EntryType direction, DateTime time, Category facility = null)
        {
            var reader = Reader.CreateInstance();
            reader.FacilityId = (facility ?? _zone).Id;
            reader.Entry = direction;
            reader.ExtendedData.UseForTimeStops = true;
            reader.ExtendedData.TimeStopScope = BookingScope.Local;
            // The turnstile host reads its readers from the database: the time-stop settings come back with the reader.
            var computer = Computer.CreateInstance();
            var port = CommunicationPort.CreateInstance();
            var controller = Controller.CreateInstance();
            var accessor = CommunicationBaseAccessor.CreateInstance();
            accessor.Insert(computer);
            port.RootId = computer.Id;
            accessor.Insert(port);
            controller.RootId = port.Id;
            accessor.Insert(controller);
            reader.RootId = controller.Id;
            accessor.Insert(reader);
            return Pass(_controller, accessor.SelectAll<Reader>().Single(r => r.Id == reader.Id), card, time);
        }

        /// <summary>A reader for one kind of media: a permanent card passes the reader of permanent cards and is refused at the one for one-time cards.</summary>
        [Theory]
        [InlineData(ReaderUseType.Permanent, true)]
        [InlineData(ReaderUseType.OneTime, false)]
        public void ReaderTakesOnlyItsKindOfMedia(ReaderUseType use, bool passes)
        {
            var reader = Reader.CreateInstance();
            reader.FacilityId = _zone.Id;
            reader.Entry = EntryType.Entry;
            reader.Use = use;

            Assert.Equal(passes, Pass(_controller, reader, Client(500m), DateTime.Now));
        }

        [Theory]
        [InlineData("blocked")]
        [InlineData("no money")]
        [InlineData("inside")]
        public void TurnstileRefusesAndMovesNothing(string reason)
        {
            var card = Client(reason == "no money" ? 0m : 500m);
            if (reason == "blocked")
            {
                var client = SuperAccountAccessor.CreateInstance().GetClient(card);
                client.IsBlocked = true;
                client.BlockReason = "Нарушение правил";
                SuperAccountAccessor.CreateInstance().Update(client);
            }
            if (reason == "inside")
                Assert.True(Pass(card, EntryType.Entry, DateTime.Now.AddMinutes(-5)));
            var visits = Amount<PaidZoneVisit>(card);
            var money = Amount<Money>(card);

            Assert.False(Pass(card, EntryType.Entry, DateTime.Now));
            Assert.Equal(visits, Amount<PaidZoneVisit>(card));
            Assert.Equal(money, Amount<Money>(card));
        }
    }
}
