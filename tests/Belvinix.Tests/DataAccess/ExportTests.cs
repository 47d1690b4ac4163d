/*
 * Tests of ExportAccessor.SelectOperations, which turns stored transactions into export operations
 * split into sells, pays and returns, and of reading SkiExportData back through a
 * DataContractSerializer. The transaction tests write MasterTransaction and TransactionDetail rows
 * as raw SQL, each at a time of its own. They then select the single operation in a one-minute
 * window from that time.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belvinix.Common;
using Belvinix.Common.Export;
using Belvinix.Core.Data.Access.Export;
using BLToolkit.Data;
using Xunit;

namespace Belvinix.Tests.DataAccess
{
    [Collection("DataAccess")]
    public class ExportTests
    {
        public ExportTests()
        {
            // Runs before each test, since xUnit makes a new instance of the class for each one.
            AccessDb.Init();
        }

        [Fact]
        public void SaleIsExportedAsSellAndPay()
        {
            var cash = AccessDb.Client("Касса");
            var client = AccessDb.Client("Клиент");
            var money = AccessDb.Category(StockName.Currency, "Рубль");
            var goods = AccessDb.Category(StockName.CountGoodsCategory, "Шоколад");
            var cashMoney = AccessDb.Stock(StockName.Money, cash, money);
            var clientMoney = AccessDb.Stock(StockName.Money, client, money);
            var clientGoods = AccessDb.Stock(StockName.CountGoods, client, goods);
            // A base time in the future, shifted by a fresh id in minutes, gives each run its own
            // minute, so the window below holds only this transaction.
            var time = new DateTime(2030, 1, 1).AddMinutes(AccessDb.NewId());
            AccessDb.Execute("INSERT INTO MasterTransaction (SuperAccountFrom, SuperAccountTo, TransTime) VALUES (@p0, @p1, @p2)", cash, client, time);
            // max(MasterTransactionId) attaches the detail to the transaction inserted just above.
            // This detail moves 300 of money from the client to the cash desk.
            AccessDb.Execute("INSERT INTO TransactionDetail (MasterTransactionId, StockInfoIdFrom, StockInfoIdTo, SuperAccountIdFrom, SuperAccountIdTo, Amount) " +
                "SELECT max(MasterTransactionId), @p0, @p1, @p2, @p3, 300 FROM MasterTransaction", clientMoney, cashMoney, client, cash);
            // The goods detail has no source stock or account, only the client receiving one unit.
            AccessDb.Execute("INSERT INTO TransactionDetail (MasterTransactionId, StockInfoIdTo, SuperAccountIdTo, Amount) " +
                "SELECT max(MasterTransactionId), @p0, @p1, 1 FROM MasterTransaction", clientGoods, client);

            var operation = ExportAccessor.CreateInstance().SelectOperations(time, time.AddMinutes(1), true).Single();

            // The goods detail becomes the operation's single Sell and the money detail its single
            // Pay, both credited to the client.
            var sell = operation.Sell.Single();
            var pay = operation.Pay.Single();
            Assert.Equal(goods, sell.CategoryId);
            Assert.Equal(client, sell.ClientId);
            Assert.Equal(StockName.Money, pay.StockType);
            Assert.Equal(300m, pay.Amount);
            Assert.Equal(client, pay.ClientId);
        }

        /// <summary>An export read back (as the notification service receives it) leaves the shared list of stock types as it was.</summary>
        [Fact]
        public void ExportReadBackLeavesTheStockTypesAsTheyWere()
        {
            // The count is taken from a new instance before any deserialisation.
            var count = new SkiExportData().StockTypeDescriptions.Count;
            var serializer = new DataContractSerializer(typeof(SkiExportData));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new SkiExportData());
            stream.Position = 0;

            var read = (SkiExportData)serializer.ReadObject(stream);

            Assert.Equal(count, read.StockTypeDescriptions.Count);
            // A new instance made after the read shows whether reading back has added to the
            // shared list.
            Assert.Equal(count, new SkiExportData().StockTypeDescriptions.Count);
        }

        /// <summary>
        /// A season pass moves from the organisation's pass type to the client's pass when sold and back when returned:
        /// the sale is exported as the client's Sell, the return as his Return.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SeasonPassMoveIsExportedByItsDirection(bool sale)
        {
            var organisation = AccessDb.Client("Организация");
            // The account is created as a client and then made an organisation with a raw update.
            AccessDb.Execute("UPDATE SuperAccount SET Type = @p0 WHERE SuperAccountId = @p1", SuperAccountType.Organization, organisation);
            var client = AccessDb.Client("Клиент");
            var pass = AccessDb.Category(StockName.AbonementType, "Абонемент");
            var passType = AccessDb.Stock(StockName.AbonementTypeStock, organisation, pass);
            var clientPass = AccessDb.Stock(StockName.Abonement, client, pass);
            var time = new DateTime(2030, 1, 1).AddMinutes(AccessDb.NewId());
            AccessDb.Execute("INSERT INTO MasterTransaction (SuperAccountFrom, SuperAccountTo, TransTime) VALUES (@p0, @p1, @p2)", organisation, client, time);
            // For a sale the detail runs from the organisation's pass-type stock to the client's
            // pass. For a return the same two stocks and the two accounts swap places.
            AccessDb.Execute("INSERT INTO TransactionDetail (MasterTransactionId, StockInfoIdFrom, StockInfoIdTo, SuperAccountIdFrom, SuperAccountIdTo, Amount) " +
                "SELECT max(MasterTransactionId), @p0, @p1, @p2, @p3, 1 FROM MasterTransaction",
                sale ? passType : clientPass, sale ? clientPass : passType, sale ? organisation : client, sale ? client : organisation);

            var operation = ExportAccessor.CreateInstance().SelectOperations(time, time.AddMinutes(1), true).Single();

            // The entry sits in Sell for a sale and in Return for a return, with the other list
            // staying empty, and it names the client in both directions.
            var entry = (sale ? operation.Sell : operation.Return).Single();
            Assert.Empty(sale ? operation.Return : operation.Sell);
            Assert.Equal(pass, entry.CategoryId);
            Assert.Equal(client, entry.ClientId);
        }
    }
}
