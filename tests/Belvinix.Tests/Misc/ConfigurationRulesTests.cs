/*
 * Checks how the Configuration wrapper for GlobalConfiguration and EmptyConfig fails on broken
 * stored settings, and how CardHelper numbers cards and checks name formats. Tests that break the
 * global row or force a local file put things back in finally blocks.
 */
using System;
using System.Configuration;
using System.IO;
using Belvinix.Common.Misc;
using BLToolkit.Data;
using LinqToDB.Data;
using Xunit;
using Config = Belvinix.Common.Misc.Configuration<Belvinix.Common.Misc.GlobalConfiguration, Belvinix.Common.Misc.EmptyConfig>;

namespace Belvinix.Tests.Misc
{
    [Collection("Misc")]
    public class ConfigurationRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the misc database
        /// ready and the global settings back at their defaults.
        /// </summary>
        public ConfigurationRulesTests()
        {
            MiscDb.Init();
            Config.ToDefaultsGlobal();
        }

        /// <summary>A broken row fails the load; no defaults are cached, so a later read tries again and fails again.</summary>
        [Fact]
        public void ABrokenGlobalConfigurationFailsEveryReadAndCachesNoDefaults()
        {
            // The stored value is an element cut off after its name, so it cannot parse.
            using (var db = new DbManager())
                db.Execute("INSERT INTO GlobalConfig (Config) VALUES (@config)", new DataParameter("config", "<GlobalConfiguration"));
            try
            {
                // Drops the cached instance so the next read of Global goes back to the table.
                Config.ResetGlobal();
                var e = Assert.Throws<ConfigurationException>(() => Config.Global);
                Assert.StartsWith("Ошибка загрузки глобальной конфигурации", e.Message);
                Assert.Throws<ConfigurationException>(() => Config.Global);
            }
            finally
            {
                // Restores the defaults so later tests in the collection do not meet the broken
                // row.
                Config.ToDefaultsGlobal();
            }
        }

        [Fact]
        public void ABrokenLocalConfigurationFileNamesTheFile()
        {
            // GetTempFileName creates an empty file with a unique name; the unterminated element
            // written into it makes the local load fail.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<EmptyConfig");
            try
            {
                // The name is forced before the reset, so the next read of Local parses this file.
                Config.ForceConfigName(file);
                Config.ResetLocal();
                var e = Assert.Throws<ConfigurationException>(() => Config.Local);
                Assert.Contains(file, e.Message);
            }
            finally
            {
                File.Delete(file);
                Config.ResetLocal();
            }
        }

        [Fact]
        public void CardNamesAreNumberedAndTheCounterIsSaved()
        {
            // Names come from a stored counter, not from the codes passed: 0, then 1. After a
            // reload the counter reads 2.
            Assert.Equal("0", CardHelper.GetNextCardName("8002"));
            Assert.Equal("1", CardHelper.GetNextCardName("8003"));
            Config.ResetGlobal();
            Assert.Equal(2, Config.Global.LastCardNumber);

            string message;
            // {2} has no value to fill and is refused. {0} takes the number and {1} the code, so 7
            // and 8002 give К-7/8002 in message.
            Assert.False(CardHelper.IsCardNameFormatValid("{2}", 1, "8002", out message));
            Assert.True(CardHelper.IsCardNameFormatValid("К-{0}/{1}", 7, "8002", out message));
            Assert.Equal("К-7/8002", message);
        }
    }
}
