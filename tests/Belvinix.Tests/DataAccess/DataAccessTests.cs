/*
 * Tests of the data-access layer against the shared PostgreSQL test database, each one reaching it
 * through the AccessDb helpers, the model's accessors or a DbManager and checking what is read
 * back. Setup rows are written either through accessors or as raw SQL through AccessDb.Execute.
 * NewCode and NewId give fresh values, so rows left by earlier runs do not match the queries. The
 * maintenance tests drive SkiDbMaintenance directly: one builds a throwaway database from the
 * create script, others check the version bookkeeping of change scripts and the purge of journals.
 */
using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.DbMaintenance;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Access.Statistics;
using Belvinix.Core.Data.Model.Accounting;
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
            // Runs before every test, since xUnit builds a new instance of the class for each one.
            AccessDb.Init();
        }

        [Fact]
        public void CreateScriptBuildsDatabaseOfCurrentVersion()
        {
            // A random eight-character suffix keeps the throwaway database apart from the test
            // database and from other runs.
            var name = "belvinix_access_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var provider = new SkiDbMaintenance { ConnectionString = AccessDb.ConnectionString };
            string version;
            // The create script comes with the version it builds, which is checked below as "1".
            var script = provider.GetInitialCreateScript(out version);
            AccessDb.Execute("CREATE DATABASE " + name);
            try
            {
                // The same provider now points at the new database, so the version properties read
                // below describe what the script built.
                provider.ConnectionString = AccessDb.ConnectionString + ";Database=" + name;
                using (var connection = provider.GetConnection())
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // The whole script is sent as one command text and runs in a single round
                        // trip.
                        command.CommandText = script;
                        command.ExecuteNonQuery();
                    }
                }

                Assert.Equal("1", version);
                // CurrentDbVersion is read from the freshly built database. Matching
                // ExpectedDbVersion and having no newer version means no change script is needed
                // after creation.
                Assert.Equal(provider.ExpectedDbVersion, provider.CurrentDbVersion);
                Assert.False(provider.HasNewVersions(provider.CurrentDbVersion));
            }
            finally
            {
                // Pooled connections opened by the provider keep sessions on the new database.
                // Clearing the pools, then dropping WITH (FORCE), which ends any remaining
                // sessions, lets the drop go through.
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

            // The lookup returns the card with its owner loaded, so the client's id is compared
            // through found.Owner.
            var found = CardAccessor.CreateInstance().SelectByCode(code);

            Assert.Equal(card, found.Id);
            Assert.Equal(client, found.Owner.Id);
            // The code with a digit appended belongs to no stored card, and the lookup yields null
            // rather than throwing.
            Assert.Null(CardAccessor.CreateInstance().SelectByCode(code + "0"));
        }

        /// <summary>Clients put into a category by age count full years: one who turns 18 tomorrow stays out of the 18 to 25 category.</summary>
        [Fact]
        public void CategoryByAgeCountsFullYears()
        {
            var categoryId = AccessDb.NewId();
            // The category is written as raw SQL and read back through the accessor, which gives
            // the test a model object to pass to SetCategoryByAge.
            AccessDb.Execute("INSERT INTO ClientCategory (ClientCategoryId, Name) VALUES (@p0, @p1)", categoryId, "Молодёжь");
            var category = ClientCategoryAccessor.CreateInstance().SelectByKey(categoryId);
            var adult = AccessDb.Client("Взрослый");
            var minor = AccessDb.Client("Подросток");
            foreach (var client in new[] { adult, minor })
            {
                var info = Stock.CreateInstance<PersonalInfo>();
                info.SuperAccountId = client;
                // The adult's birthday is exactly eighteen years ago, so he turns 18 today and
                // falls inside. The minor's is one day later, which leaves him at 17 full years
                // until tomorrow.
                info.Birthday = DateTime.Today.AddYears(-18).AddDays(client == adult ? 0 : 1);
                PersonalInfoAccessor.CreateInstance().Insert(info);
            }

            SuperAccountAccessor.CreateInstance().SetCategoryByAge(category, 18, 25);

            using (var db = new DbManager())
            {
                // Only the two clients are read, mapped from client id to the id of the category
                // each now holds.
                var categories = db.GetTable<SuperAccount>().Where(a => a.Id == adult || a.Id == minor).ToDictionary(a => a.Id, a => a.ClientCategory.Id);
                Assert.Equal(category.Id, categories[adult]);
                Assert.NotEqual(category.Id, categories[minor]);
            }
        }

        [Fact]
        public void GeneratedCardCodeHasPrefixAndLength()
        {
            // A prefix of "77" with a length of 12 leaves ten generated characters after the
            // prefix, all of which must be digits.
            var code = CardGenerator.GenerateCode(CardGenerrateAlgorithm.Default, "77", 12, "Карта");

            Assert.Equal(12, code.Length);
            Assert.StartsWith("77", code);
            Assert.True(code.All(char.IsDigit));
        }

        [Fact]
        public void PaidZoneStatisticsCountClientsInside()
        {
            // Four visits are stored in one zone: two clients inside with amount 1, one with
            // amount 0, and a staff member with amount 1. A count of 2 shows that both the zero
            // visit and the staff member are left out.
            var zone = AccessDb.Category(StockName.PaidZone, "Бассейн");
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Петров"), zone, amount: 1);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Сидоров"), zone, amount: 1);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Вышел"), zone, amount: 0);
            AccessDb.Stock(StockName.PaidZoneVisit, AccessDb.Client("Инструктор", isStuff: true), zone, amount: 1);

            var view = StatisticsAccessor.CreateInstance().SelectZoneViews().Single(v => v.CategoryId == zone);

            Assert.Equal(2, view.CurrentAmount);
            Assert.Equal("Бассейн", view.CategoryName);
        }

        /// <summary>
        /// The mixed statistics find the address of their zone service in the settings (Storage, a table the create script
        /// quotes): none at first, which stores an empty one, then the one set.
        /// </summary>
        [Fact]
        public void MixedStatisticsKeepTheirServiceAddressInStorage()
        {
            // The key is deleted first, so the read starts from no stored address whatever an
            // earlier run left.
            AccessDb.Execute("DELETE FROM \"Storage\" WHERE \"Key\" = @p0", "SkiBelvinix2.StatsProvider.Url");

            Assert.Equal("", MixedStatsProvider.GetServiceAddress());
            MixedStatsProvider.SetServiceAddress("net.tcp://localhost:8766/Zones");
            Assert.Equal("net.tcp://localhost:8766/Zones", MixedStatsProvider.GetServiceAddress());
        }

        [Fact]
        public void TransactionSavedAndReadBack()
        {
            var from = AccessDb.Client("Касса");
            var to = AccessDb.Client("Клиент");
            var place = Stock.CreateInstance<Geography>();
            place.Name = "Склон";
            var mt = new MasterTransaction { SuperAccountFrom = from, SuperAccountTo = to, TransTime = DateTime.Now, ServerTime = DateTime.Now, ExternalId = "ext", Place = place };
            // One DbManager serves all three inserts. The place is inserted first so that the
            // transaction can refer to it.
            using (var db = new DbManager())
            {
                GeographyAccessor.CreateInstance().Insert(db, place);
                // AutoIncrQuery fills mt.Id from the database, and the detail below takes that id
                // as its MasterTransactionId.
                new AutoIncrQuery<MasterTransaction>().Insert(db, mt);
                new SqlQuery<TransactionDetail>().Insert(db, new TransactionDetail { MasterTransactionId = mt.Id, SuperAccountIdFrom = from, SuperAccountIdTo = to, Amount = 150m });
            }

            var read = TransactionAccessor.CreateInstance().SelectByKey(mt.Id);

            Assert.True(mt.Id > 0);
            Assert.Equal("ext", read.ExternalId);
            Assert.Equal(150m, read.Details.Single().Amount);
            // The read-back details point to the very master object that was read, not to a second
            // copy.
            Assert.Same(read, read.Details[0].MasterTransaction);
            Assert.Equal("Склон", read.Place.Name);
        }

        /// <summary>Ski-rule discounts and kursovka details name their identity on the class ([Identity(FieldName = "Id")] over
        /// Stock's NonUpdatable Id): each row gets its own id from the database.</summary>
        [Fact]
        public void RulesAndKursovkaDetailsGetTheirOwnIds()
        {
            // Two rules inserted in turn must each get a non-zero id of their own.
            var rules = DataAccessor.CreateInstance<RuleAccessor>();
            var first = Stock.CreateInstance<Belvinix.Core.Data.Model.SkiRules.SkiRuleDataObject>();
            var second = Stock.CreateInstance<Belvinix.Core.Data.Model.SkiRules.SkiRuleDataObject>();
            first.Name = "Скидка 1";
            second.Name = "Скидка 2";
            rules.Insert(first);
            rules.Insert(second);
            Assert.NotEqual(0, first.Id);
            Assert.NotEqual(first.Id, second.Id);

            var kursovka = Stock.CreateInstance<Belvinix.Core.Data.Model.Kursovki.Kursovka>();
            kursovka.Owner = SuperAccountAccessor.CreateInstance().SelectByKey(AccessDb.Client("Курсовка"));
            kursovka.Start = DateTime.Today;
            kursovka.End = DateTime.Today.AddDays(7);
            for (var i = 1; i <= 2; i++)
                Belvinix.Core.Data.Model.Kursovki.KursovkaDetail.CreateInstance(kursovka).Cost = 100 * i;
            var kursovki = DataAccessor.CreateInstance<KursovkaAccessor>();
            kursovki.Insert(kursovka);
            // Ordering by id gives the comparison a fixed order of lines.
            Assert.Equal(new[] { 100m, 200m }, kursovki.SelectByKey(kursovka.Id).Details.OrderBy(d => d.Id).Select(d => d.Cost));

            // a line taken off the pass is deleted when the pass is saved
            var stored = kursovki.SelectByKey(kursovka.Id);
            stored.Details.Remove(stored.Details.Single(d => d.Cost == 100m));
            kursovki.Update(stored);
            Assert.Equal(new[] { 200m }, kursovki.SelectByKey(kursovka.Id).Details.Select(d => d.Cost));
        }

        /// <summary>A prize rule keeps its body (limits, prize, goods) in one column through its SerializationMapper.</summary>
        [Fact]
        public void PrizeRuleReadsBackWhole()
        {
            // The rule is active and its window runs from a day before now to a day after, so
            // SelectActive returns it.
            var rule = new Belvinix.Core.Data.Model.SkiRules.TransactionProcessingRule { Name = "Приз", IsActive = true, From = DateTime.Now.AddDays(-1), To = DateTime.Now.AddDays(1), MaxUsed = 2, SpanMinutes = 1440, PrizeCategoryId = 7, PrizeStockType = StockName.Abonement1Zone30Days };
            rule.ListGoods.Add(new Belvinix.Core.Data.Model.SkiRules.TransactionProcessingRule.AccountStockRule { CategoryId = 5, MinAmount = 100, StockName = StockName.Card });
            DataAccessor.CreateInstance<TransactionProcessingRuleAccessor>().Insert(rule);

            // Other active rules may be stored, so the one inserted is picked out by its id.
            var read = DataAccessor.CreateInstance<TransactionProcessingRuleAccessor>().SelectActive().Single(r => r.TransactionProcessingRuleId == rule.TransactionProcessingRuleId);

            Assert.Equal(new[] { 2, 1440, 7 }, new[] { read.MaxUsed, read.SpanMinutes, read.PrizeCategoryId });
            Assert.Equal(StockName.Abonement1Zone30Days, read.PrizeStockType);
            Assert.Equal(100m, read.ListGoods.Single(g => g.CategoryId == 5 && g.StockName == StockName.Card).MinAmount);
            // No payment rule was added, and the list reads back empty.
            Assert.Empty(read.ListPayment);
        }

        [Fact]
        public void PurgeDeletesJournalsBeforeDateUntilSqlServerPart()
        {
            var code = AccessDb.NewCode();
            // Each code gets two defects, one long past and one now. Only the old one falls before
            // the cut-off.
            AccessDb.Execute("INSERT INTO Defect (CardCode, \"Time\") VALUES (@p0, @p1), (@p0, @p2)", code, new DateTime(2001, 1, 1), DateTime.Now);
            // events of the cut-off's own day: the one after the cut-off stays
            AccessDb.Execute("INSERT INTO HardwareEvent (Card, \"Time\") VALUES (@p0, @p1), (@p0, @p2)", code, new DateTime(2010, 1, 1, 8, 0, 0), new DateTime(2010, 1, 1, 16, 0, 0));
            var provider = new SkiDbMaintenance { ConnectionString = AccessDb.ConnectionString };
            string message;

            // CanClean reports whether a purge may run here; its message is not checked.
            Assert.True(provider.CanClean(out message));
            // the purge of transactions switches SQL Server's constraints off (NOCHECK), which PostgreSQL does not run
            Assert.ThrowsAny<Exception>(() => provider.Clean(DateTime.MinValue, new DateTime(2010, 1, 1, 12, 0, 0)));
            // The counts are taken after the failed call. By then the journals are already purged,
            // leaving one defect and the later hardware event for the code.
            using (var db = new DbManager())
            {
                Assert.Equal(1, db.SetCommand("SELECT count(*) FROM Defect WHERE CardCode = @c", db.Parameter("c", code)).ExecuteScalar<int>());
                Assert.Equal(1, db.SetCommand("SELECT count(*) FROM HardwareEvent WHERE Card = @c", db.Parameter("c", code)).ExecuteScalar<int>());
                // The event left is the one at 16:00, after the noon cut-off.
                Assert.Equal(new DateTime(2010, 1, 1, 16, 0, 0), db.SetCommand("SELECT \"Time\" FROM HardwareEvent WHERE Card = @c", db.Parameter("c", code)).ExecuteScalar<DateTime>());
            }
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("1", false)]
        [InlineData("124", false)]
        public void ChangeScriptOnlyForNewDatabase(string from, bool hasScript)
        {
            string next;
            // Only version "0", a database without schema, has a change script; for "1" and "124"
            // the script is null. In all three cases the next version is the given one plus one.
            var script = new SkiDbMaintenance().GetChangeScript(from, out next);

            Assert.Equal(hasScript, script != null);
            Assert.Equal((int.Parse(from) + 1).ToString(), next);
        }

        [Fact]
        public void WrongVersionIsRejected()
        {
            string next;
            // A version that is not a number is refused with an ArgumentException whose message
            // names it.
            var e = Assert.Throws<ArgumentException>(() => new SkiDbMaintenance().GetChangeScript("v1", out next));
            Assert.Contains("v1", e.Message);
            // The file name pads both versions to three digits: 7 gives from_v007_to_v008.
            Assert.Equal("from_v007_to_v008", SkiDbMaintenance.GetChangeScriptFileNameByVersion(7));
        }
    }
}
