using System;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Xunit;

namespace Belvinix.Tests.Model
{
    [Collection("Model")]
    public class CardTests
    {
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
            var card = ClientCard(oneTime, codeEmit);
            Assert.Equal(blocks, card.BlocksClientDelete(true, DateTime.Now));
        }

        [Fact]
        public void Card_DisplayNameByMediaTypeFormat()
        {
            var card = ClientCard(false, CodeEmit.ReadFromMedia);
            Assert.Equal("№ 7001", card.DisplayName);
            card.MediaType.DisplayFormat = null;
            Assert.Equal("7001", card.DisplayName);
        }

        [Theory]
        [InlineData("2026-12-20", true)]
        [InlineData("2027-04-02", false)]
        [InlineData("2027-01-05", false)]
        public void SeasonPass_ValidInsideItsPeriodOutsideHolds(string date, bool valid)
        {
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
    }
}
