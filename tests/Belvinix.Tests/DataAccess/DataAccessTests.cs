using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.DbMaintenance;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Access.Statistics;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Transactions;
using BLToolkit.DataAccess;
using BLToolkit.Data;
using Xunit;

namespace Belvinix.Tests.DataAccess
{
    [Collection("DataAccess")]
    public class DataAccessTests
    {
        public DataAccessTests()
        {
            AccessDb.Init();
        }

        [Fact]
        public void CreateScriptBuildsDatabaseOfCurrentVersion()
        {
            var name = "belvinix_access_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var provider = new SkiDbMaintenance { ConnectionString = AccessDb.ConnectionString };
            string version;
            var script = provider.GetInitialCreateScript(out version);
            AccessDb.Execute("CREATE DATABASE " + name);
            try
            {
                provider.ConnectionString = AccessDb.ConnectionString + ";Database=" + name;
                using (var connection = provider.GetConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = script;
                        command.ExecuteNonQuery();
                    }
                }

                Assert.Equal("1", version);
                Assert.Equal(provider.ExpectedDbVersion, provider.CurrentDbVersion);
                Assert.False(provider.HasNewVersions(provider.CurrentDbVersion));
            }
            finally
            {
                Npgsql.NpgsqlConnection.ClearAllPools();
                AccessDb.Execute("DROP DATABASE " + name + " WITH (FORCE)");
            }
        }

        [Fact]
        public void ClientAndCardFoundByCode()
        {
            var code = AccessDb.NewCode();
            var client = AccessDb.Client("Иванов");
            var media = AccessDb.Category(StockName.CardMediaType, "Карта");
            var card = AccessDb.Stock(StockName.PhysicalCard, client, media, code);

            var found = CardAccessor.CreateInstance().SelectByCode(code);

            Assert.Equal(card, found.Id);
            Assert.Equal(client, found.Owner.Id);
            Assert.Null(CardAccessor.CreateInstance().SelectByCode(code + "0"));
        }

        [Fact]
        public void GeneratedCardCodeHasPrefixAndLength()
        {
            var code = CardGenerator.GenerateCode(CardGenerrateAlgorithm.Default, "77", 12, "Карта");

            Assert.Equal(12, code.Length);
            Assert.StartsWith("77", code);
            Assert.True(code.All(char.IsDigit));
        }

        [Fact]
        public void PaidZoneStatisticsCountClientsInside()
        {
            var zone = AccessDb.Category(StockName.PaidZone, "Бассейн");
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Петров"), zone, amount: 1);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Сидоров"), zone, amount: 1);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Вышел"), zone, amount: 0);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Инструктор", isStuff: true), zone, amount: 1);

            var view = StatisticsAccessor.CreateInstance().SelectZoneViews().Single(v => v.CategoryId == zone);

            Assert.Equal(2, view.CurrentAmount);
            Assert.Equal("Бассейн", view.CategoryName);
        }

        [Fact]
        public void TransactionSavedAndReadBack()
        {
            var from = AccessDb.Client("Касса");
            var to = AccessDb.Client("Клиент");
            var place = Stock.CreateInstance<Geography>();
            place.Name = "Склон";
            var mt = new MasterTransaction { SuperAccountFrom = from, SuperAccountTo = to, TransTime = DateTime.Now, ServerTime = DateTime.Now, ExternalId = "ext", Place = place };
            using (var db = new DbManager())
            {
                GeographyAccessor.CreateInstance().Insert(db, place);
                new AutoIncrQuery<MasterTransaction>().Insert(db, mt);
                new SqlQuery<TransactionDetail>().Insert(db, new TransactionDetail { MasterTransactionId = mt.Id, SuperAccountIdFrom = from, SuperAccountIdTo = to, Amount = 150m });
            }

            var read = TransactionAccessor.CreateInstance().SelectByKey(mt.Id);

            Assert.True(mt.Id > 0);
            Assert.Equal("ext", read.ExternalId);
            Assert.Equal(150m, read.Details.Single().Amount);
            Assert.Same(read, read.Details[0].MasterTransaction);
            Assert.Equal("Склон", read.Place.Name);
        }

        [Fact]
        public void PurgeDeletesJournalsBeforeDateUntilSqlServerPart()
        {
            var code = AccessDb.NewCode();
            AccessDb.Execute("INSERT INTO Defect (CardCode, \"Time\") VALUES (@p0, @p1), (@p0, @p2)", code, new DateTime(2001, 1, 1), DateTime.Now);
            var provider = new SkiDbMaintenance { ConnectionString = AccessDb.ConnectionString };
            string message;

            Assert.True(provider.CanClean(out message));
            // the purge of transactions switches SQL Server's constraints off (NOCHECK), which PostgreSQL does not run
            Assert.ThrowsAny<Exception>(() => provider.Clean(DateTime.MinValue, new DateTime(2010, 1, 1)));
            using (var db = new DbManager())
                Assert.Equal(1, db.SetCommand("SELECT count(*) FROM Defect WHERE CardCode = @c", db.Parameter("c", code)).ExecuteScalar<int>());
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("1", false)]
        [InlineData("124", false)]
        public void ChangeScriptOnlyForNewDatabase(string from, bool hasScript)
        {
            string next;
            var script = new SkiDbMaintenance().GetChangeScript(from, out next);

            Assert.Equal(hasScript, script != null);
            Assert.Equal((int.Parse(from) + 1).ToString(), next);
        }

        [Fact]
        public void WrongVersionIsRejected()
        {
            string next;
            var e = Assert.Throws<ArgumentException>(() => new SkiDbMaintenance().GetChangeScript("v1", out next));
            Assert.Contains("v1", e.Message);
            Assert.Equal("from_v007_to_v008", SkiDbMaintenance.GetChangeScriptFileNameByVersion(7));
        }
    }
}
