// Stand-in for the plug-in contract of the outside database-maintenance tool (DK.DbMaintenance.Contracts), which is not
// in the tree: the one interface that its providers (006 SkiDbMaintenance, exported through MEF) implement, with the
// members they implement. The tool creates a database from the initial create script, upgrades it script by script
// and purges old data.
using System;
using System.Data;

namespace DK.DbMaintenance.Contracts
{
	public interface IDbMaintenanceProvider
	{
		string ProviderName { get; }
		string NewDatabaseName { get; }
		string ConnectionString { get; set; }
		string CurrentDbVersion { get; }
		string ExpectedDbVersion { get; }
		bool IsValidDatabase { get; }

		IDbConnection GetConnection();
		string GetInitialCreateScript(out string newVersion);
		string GetChangeScript(string fromVersion, out string newVersion);
		bool HasNewVersions(string fromVersion);
		bool IsKnownVersion(string version);
		bool CanClean(out string message);
		void Clean(DateTime from, DateTime to);
	}
}
