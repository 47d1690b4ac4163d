using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Tests.DataAccess;
using ALVITIA.Common.Log;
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
            var pass = new UnifiedPass(reader, card, time);
            try
            {
                pass.PassContext = _controller.GetPassContext(pass);
                pass.CurrAction = UPassAction.Begin;
                _controller.TryAccess(pass);
                if (!pass.Accessed)
                    return false;
                pass.CurrAction |= UPassAction.End;
                _controller.TryAccess(pass);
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
            DateTime from = DateTime.Today, to = from.AddDays(1);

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

        bool TimeStop(string card, EntryType direction, DateTime time)
        {
            var reader = Reader.CreateInstance();
            reader.FacilityId = _zone.Id;
            reader.Entry = direction;
            reader.ExtendedData.UseForTimeStops = true;
            reader.ExtendedData.TimeStopScope = BookingScope.Local;
            var pass = new UnifiedPass(reader, card, time);
            pass.PassContext = _controller.GetPassContext(pass);
            pass.CurrAction = UPassAction.Begin;
            _controller.TryAccess(pass);
            pass.CurrAction |= UPassAction.End;
            _controller.TryAccess(pass);
            return pass.Accessed;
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
