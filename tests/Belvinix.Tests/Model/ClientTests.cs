/*
 * Saves a client with a card, a money balance and a season pass through ModelDb, then reads each
 * back with LINQ and compares. Categories go in first, then the client, then each stock. That way
 * the media type, currency, pass type and owner already have ids when the rows that point to them
 * are inserted.
 */
using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Xunit;

namespace Belvinix.Tests.Model
{
    [Collection("Model")]
    public class ClientTests
    {
        [Fact]
        public void ClientWithCardMoneyAndSeasonPass_IsSavedAndLoaded()
        {
            using (var db = ModelDb.Open())
            {
                var mediaType = Stock.CreateInstance<CardMediaType>();
                mediaType.Name = "Карта клиента";
                var currency = Stock.CreateInstance<Currency>();
                currency.Name = "Рубль";
                var passType = Stock.CreateInstance<AbonementType>();
                passType.Name = "Сезонный";
                ModelDb.Insert(db, mediaType);
                ModelDb.Insert(db, currency);
                ModelDb.Insert(db, passType);

                var client = SuperAccount.CreateInstance();
                client.Name = "Иванов Иван";
                ModelDb.Insert(db, client);

                var card = Card.CreateInstance("100200300");
                card.MediaType = mediaType;
                card.Owner = client;
                // CreateInstances for a currency yields exactly one stock, a Money. Single throws
                // if that changes.
                var money = (Money)AccountStock.CreateInstances(currency).Single();
                money.Amount = 1500m;
                money.Owner = client;
                var pass = Stock.CreateInstance<Abonement>();
                pass.StockCategory = passType;
                pass.Start = new DateTime(2026, 12, 1);
                pass.End = new DateTime(2027, 3, 31);
                pass.IsTimePatternApplied = true;
                pass.Owner = client;
                // Setting Owner adds each stock to client.AccountStocks, so the card, money and
                // pass make three, and the loop inserts all of them.
                Assert.Equal(3, client.AccountStocks.Count);
                foreach (AccountStock stock in client.AccountStocks)
                    ModelDb.Insert(db, stock);

                var loaded = db.GetTable<SuperAccount>().Single(a => a.Id == client.Id);
                Assert.Equal("Иванов Иван", loaded.Name);
                // Each query also filters by StockType, because the owner alone matches all three
                // of the client's stocks.
                var loadedCard = db.GetTable<Card>().Single(c => c.Owner.Id == client.Id && c.StockType == StockName.Card);
                Assert.Equal("100200300", loadedCard.Code);
                Assert.Equal(mediaType.Id, loadedCard.StockCategory.Id);
                var loadedMoney = db.GetTable<Money>().Single(m => m.Owner.Id == client.Id && m.StockType == StockName.Money);
                Assert.Equal(1500m, loadedMoney.Amount);
                var loadedPass = db.GetTable<Abonement>().Single(p => p.Owner.Id == client.Id && p.StockType == StockName.Abonement);
                Assert.Equal(new DateTime(2027, 3, 31), loadedPass.End);
                // A freshly loaded object has no pending changes.
                Assert.False(loadedPass.IsDirty);
            }
        }
    }
}
