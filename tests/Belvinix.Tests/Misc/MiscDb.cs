using System;
using BLToolkit.Data;
using Xunit;

namespace Belvinix.Tests.Misc
{
    /// <summary>Configuration and licensing keep static state (cached global configuration, SoftwareLicensing): their tests run one by one.</summary>
    [CollectionDefinition("Misc")]
    public class MiscCollection
    {
    }

    public static class MiscDb
    {
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BELVINIX_TEST_DB")
            ?? "Host=localhost;Username=belvinix;Password=belvinix;Database=belvinix";

        static MiscDb()
        {
            DbManager.AddConnectionString(ConnectionString);
        }

        public static void Init()
        {
        }
    }
}
