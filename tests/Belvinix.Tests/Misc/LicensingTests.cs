using System;
using Belvinix.Common.Misc;
using BLToolkit.Data;
using LicenseServer;
using LinqToDB.Data;
using Xunit;

namespace Belvinix.Tests.Misc
{
    /// <summary>
    /// SoftwareLicensing reads the licence server's address from Storage once per process and keeps it: each check runs in
    /// a new AppDomain, as a new program would.
    /// </summary>
    [Collection("Misc")]
    public class LicensingTests
    {
        const string HostKey = "DK.License.Server.Host";

        public class Probe : MarshalByRefObject
        {
            /// <summary>Sale-side checks as a cash desk makes them: [IsEnabled, IsLicenseValid, message, CheckLicense, error, terminals, lease].</summary>
            public string[] Run(string connectionString)
            {
                DbManager.AddConnectionString(connectionString);
                string message, error = null;
                var valid = SoftwareLicensing.Instance.IsLicenseValid(out message);
                var check = SoftwareLicensing.CheckLicense("Cashier", e => error = e, w => { }, () => false, e => { });
                return new[]
                {
                    SoftwareLicensing.Instance.IsEnabled.ToString(), valid.ToString(), message, check.ToString(), error,
                    SoftwareLicensing.Instance.GatInfoTerminalsCount.ToString(), LicensingContext.CashierData.IsLease.ToString(),
                };
            }
        }

        static string[] RunInNewDomain()
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = typeof(Probe).Assembly.Location + ".config",
            };
            // not unloaded: under Mono AppDomain.Unload waits for the domain's connection-pool threads and hangs
            var domain = AppDomain.CreateDomain("licensing", null, setup);
            var probe = (Probe)domain.CreateInstanceAndUnwrap(typeof(Probe).Assembly.FullName, typeof(Probe).FullName);
            return probe.Run(MiscDb.ConnectionString);
        }

        static void SetHost(string url)
        {
            using (var db = new DbManager())
            {
                db.Execute("DELETE FROM \"Storage\" WHERE \"Key\" = @key", new LinqToDB.Data.DataParameter("key", HostKey));
                if (url != null)
                    db.Execute("INSERT INTO \"Storage\" (\"Key\", \"Object\") VALUES (@key, @url)",
                        new LinqToDB.Data.DataParameter("key", HostKey), new LinqToDB.Data.DataParameter("url", url));
            }
        }

        public LicensingTests()
        {
            MiscDb.Init();
        }

        [Fact]
        public void TheRefusingServerDeniesTheSale()
        {
            // the stand-in runs as its own program, as the licence server does
            var server = new RefusingServerProcess();
            try
            {
                SetHost(server.Url);
                var r = RunInNewDomain();
                Assert.Equal(new[] { "True", "False", RefusingLicenseServer.RefusalMessage, "False", RefusingLicenseServer.RefusalMessage, "0", "False" }, r);
            }
            finally
            {
                SetHost(null);
                server.Dispose();
            }
        }

        [Fact]
        public void AnUnreachableServerDeniesTheSale()
        {
            SetHost(RefusingServerProcess.FreeUrl());
            try
            {
                var r = RunInNewDomain();
                Assert.Equal("False", r[1]);
                Assert.False(string.IsNullOrEmpty(r[2]));
                Assert.Equal("False", r[3]);
                Assert.Equal("0", r[5]);
            }
            finally
            {
                SetHost(null);
            }
        }

        /// <summary>Without a server in Storage licensing is off: sales go on, features of the local key stay off (no key).</summary>
        [Fact]
        public void WithoutAServerLicensingIsOff()
        {
            SetHost(null);
            var r = RunInNewDomain();
            Assert.Equal("False", r[0]);
            Assert.Equal("True", r[3]);
            Assert.Null(r[4]);
            Assert.Equal(int.MaxValue.ToString(), r[5]);
            Assert.Equal("False", r[6]);
        }
    }
}
