using System;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Base;
using LinqToDB;
using LinqToDB.Data;
using Xunit;

namespace Belvinix.Tests.Model
{
    /// <summary>The model's tests share the database (their own rows) and the model's static state: they run one by one.</summary>
    [CollectionDefinition("Model")]
    public class ModelCollection
    {
    }

    public static class ModelDb
    {
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BELVINIX_TEST_DB")
            ?? "Host=localhost;Username=belvinix;Password=belvinix;Database=belvinix";

        static ModelDb()
        {
            DbManager.AddConnectionString(ConnectionString);
        }

        public static DbManager Open()
        {
            return new DbManager();
        }

        /// <summary>Gives the object a new id (GlobalId, as the data access layer does) and inserts it.</summary>
        public static T Insert<T>(DbManager db, T obj) where T : Stock
        {
            obj.Id = db.Execute<int>("INSERT INTO GlobalId (StockType) VALUES (0) RETURNING Id");
            db.Insert(obj);
            obj.AcceptChanges();
            return obj;
        }
    }
}
