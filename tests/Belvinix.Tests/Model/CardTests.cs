/*
 * Exercises the card, money and season pass rules of the data model in memory, with no database.
 * ClientCard builds a client SuperAccount that owns a money stock and a card, whose media type the
 * card tests vary. The other tests build cash desks, passes, holds and pass types directly through
 * Stock.CreateInstance and check only what the model's methods return.
 */
using System;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Xunit;

namespace Belvinix.Tests.Model
{
    // the test folder Belvinix.Tests.CashDesk would hide the model's CashDesk here
    using CashDesk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;

    [Collection("Model")]
    public class CardTests
    {
        /// <summary>
        /// Setting Owner ties each stock to the client, so the card's client also holds money when
        /// BlocksClientDelete is checked.
        /// </summary>
        static Card ClientCard(bool oneTime, CodeEmit codeEmit)
        {
            var mediaType = Stock.CreateInstance<CardMediaType>();
            mediaType.Name = "Браслет";
            mediaType.OneTime = oneTime;
            mediaType.CodeEmitType = codeEmit;
            mediaType.DisplayFormat = "№ {0}";
            var client = SuperAccount.CreateInstance();
            var money = Stock.CreateInstance<Money>();
            money.StockCategory = Stock.CreateInstance<Currency>();
            money.Owner = client;
            var card = Card.CreateInstance("7001");
            card.MediaType = mediaType;
            card.Owner = client;
            return card;
        }

        [Theory]
        [InlineData(true, CodeEmit.ReadFromMedia, false)]
        [InlineData(false, CodeEmit.ReadFromMedia, true)]
        [InlineData(false, CodeEmit.GenerateInDk, false)]
        public void Card_BlocksClientDelete(bool oneTime, CodeEmit codeEmit, bool blocks)
        {
            // Only a reusable card whose code is read from the media blocks deleting its client. A
            // one-time card does not, and neither does a card whose code is generated.
            var card = ClientCard(oneTime, codeEmit);
            Assert.Equal(blocks, card.BlocksClientDelete(true, DateTime.Now));
        }

        [Fact]
        public void Card_DisplayNameByMediaTypeFormat()
        {
            var card = ClientCard(false, CodeEmit.ReadFromMedia);
            Assert.Equal("№ 7001", card.DisplayName);
            // With no format, the display name falls back to the bare code.
            card.MediaType.DisplayFormat = null;
            Assert.Equal("7001", card.DisplayName);
        }

        [Fact]
        public void SellDestination_ClientGetsTheStockOfTheCategory_UnconfiguredPointFailsStrictCheck()
        {
            var currency = Stock.CreateInstance<Currency>();
            currency.Id = 77;
            var cashDesk = Stock.CreateInstance<CashDesk>();
            cashDesk.Name = "Касса 1";
            var spMoney = Stock.CreateInstance<Money>();
            spMoney.StockCategory = currency;
            spMoney.Owner = cashDesk.SuperAccount;
            var client = SuperAccount.CreateInstance();

            // With the default check, AssertSpRights returns the point's own stock and a client
            // stock owned by the client, in the same currency, id 77.
            var result = spMoney.AssertSpRights(null, cashDesk, client);
            Assert.Same(spMoney, result.FoundSpStock);
            Assert.Same(client, result.FoundClientStock.Owner);
            Assert.Equal(currency.Id, result.FoundClientStock.StockCategory.Id);
            // UseExisting only looks stocks up: a new client with no money stock gets null.
            Assert.Null(spMoney.AssertSpRights(null, cashDesk, SuperAccount.CreateInstance(), CheckRightParam.UseExisting).FoundClientStock);

            var otherDesk = Stock.CreateInstance<CashDesk>();
            // Under Strict, a desk that holds no stock of this category makes the check throw
            // TerminateException.
            Assert.Throws<Belvinix.Common.Misc.TerminateException>(() => SellerExtensions.AssertSpRights<Money>(null, result.FoundClientStock, otherDesk, client, CheckRightParam.Strict));
        }

        [Theory]
        [InlineData("2026-12-20", true)]
        [InlineData("2027-04-02", false)]
        [InlineData("2027-01-05", false)]
        public void SeasonPass_ValidInsideItsPeriodOutsideHolds(string date, bool valid)
        {
            // The pass runs from 1 December to 31 March, with a hold from 1 to 10 January. 20
            // December is valid. 2 April lies past the end and 5 January inside the hold, so both
            // fail with a message; a valid date leaves message null.
            var pass = Stock.CreateInstance<Abonement>();
            pass.IsTimePatternApplied = true;
            pass.Start = new DateTime(2026, 12, 1);
            pass.End = new DateTime(2027, 3, 31);
            var hold = Stock.CreateInstance<TimableHold>();
            hold.From = new DateTime(2027, 1, 1);
            hold.To = new DateTime(2027, 1, 10);
            pass.Holds.Add(hold);

            string message;
            Assert.Equal(valid, pass.IsValidForDate(null, DateTime.Parse(date), 0, out message));
            Assert.Equal(valid, message == null);
        }

        [Fact]
        public void SeasonPass_CheckOfItsPassLimitKeepsThePassJustCounted()
        {
            var passType = Stock.CreateInstance<AbonementType>();
            passType.Days = 1;
            passType.Passes = 3;
            var pass = Stock.CreateInstance<Abonement>();
            pass.StockCategory = passType;
            pass.IsActive = true;
            // AcceptChanges clears the pending edits, so the pass starts from a saved state.
            pass.AcceptChanges();
            var now = DateTime.Now;

            // Counts one pass at now: PassesDone becomes 1, and TillDate moves to midnight
            // tomorrow because the type lasts one day. CanPass must still allow entry, since only
            // one of three passes is used, and must not count again.
            pass.IncrementPasses(now);
            string message;
            Assert.True(pass.CanPass(now, out message));
            Assert.Equal(1, pass.PassesDone);
            Assert.Equal(now.Date.AddDays(1), pass.TillDate);
        }
    }
}
