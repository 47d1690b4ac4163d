/*
 * Sets up database access for the data tests. The static constructor registers the connection
 * string with BLToolkit's DbManager once, before any member is used. The helpers insert rows with
 * plain SQL, using ids from the global id counter. Each insert helper returns the new id, so a
 * test can chain them: a client, a category, then a stock the client owns in that category.
 */
using System;
using Belvinix.Common;
using Belvinix.Core.Data.Access.QueryObjects;
using BLToolkit.Data;
using Xunit;

namespace Belvinix.Tests.DataAccess
{
    /// <summary>The accessors share static state (connection string, cached instances) and the tests create databases: they run one by one, apart from the other collections.</summary>
    [CollectionDefinition("DataAccess", DisableParallelization = true)]
    public class DataAccessCollection
    {
    }

    /// <summary>The test database (BELVINIX_TEST_DB, schema from create_v001.sql) and rows written the way the program stores them.</summary>
    public static class AccessDb
    {
        /// <summary>
        /// BELVINIX_TEST_DB, when set, replaces the built-in local connection string.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BELVINIX_TEST_DB")
            ?? "Host=localhost;Username=belvinix;Password=belvinix;Database=belvinix";

        static AccessDb()
        {
            DbManager.AddConnectionString(ConnectionString);
        }

        /// <summary>
        /// The method has no body, but calling it still runs the static constructor first, which
        /// registers the connection string.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>A new object id from the GlobalId counter.</summary>
        public static int NewId()
        {
            return GlobalIdQuery.GetGlobalId();
        }

        public static string NewCode()
        {
            // Drops the first six digits of the tick count and appends a random number from 100 to
            // 998, so two codes made within one tick still differ. For example, ticks ending in
            // 345678 followed by 512 give a code ending in 345678512.
            return DateTime.Now.Ticks.ToString().Substring(6) + new Random().Next(100, 999);
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var db = new DbManager())
            {
                // Values bind by position to @p0, @p1 and so on. Enum values are converted with
                // Convert.ToInt32 before binding.
                var ps = new System.Data.IDbDataParameter[values.Length];
                for (var i = 0; i < values.Length; i++)
                    ps[i] = db.Parameter("p" + i, values[i] is Enum ? Convert.ToInt32(values[i]) : values[i]);
                db.SetCommand(sql, ps).ExecuteNonQuery();
            }
        }

        public static int Client(string name, bool isStuff = false)
        {
            var id = NewId();
            // The client always starts unblocked, with its last transaction time set to now().
            Execute("INSERT INTO SuperAccount (SuperAccountId, Descr, Type, IsStuff, IsBlocked, LastTransactionTime) VALUES (@p0, @p1, @p2, @p3, false, now())",
                id, name, SuperAccountType.Client, isStuff);
            return id;
        }

        public static int Category(StockName type, string name)
        {
            var id = NewId();
            Execute("INSERT INTO Category (CategoryId, StockType, Name) VALUES (@p0, @p1, @p2)", id, type, name);
            return id;
        }

        public static int Stock(StockName type, int owner, int category, string code = null, decimal amount = 0)
        {
            var id = NewId();
            // The code may be null and the amount defaults to 0. The stock is always inserted as
            // active.
            Execute("INSERT INTO AccountStock (AccountStockId, StockType, SuperAccountId, CategoryId, Code, Amount, IsActive) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, true)",
                id, type, owner, category, code, amount);
            return id;
        }
    }
}
