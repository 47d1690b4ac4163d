// Example of the maintenance tool's part (the tool itself is not in the tree): it finds the provider that 006 exports
// through MEF, creates an empty database from the provider's create script, reads its version and purges the data
// before a date.
// Usage: DbMaintenanceExample "Host=localhost;Username=belvinix;Password=belvinix;Database=postgres" [database] [yyyy-MM-dd]
using System;
using System.ComponentModel.Composition.Hosting;
using System.Data;

using BLToolkit.Data;
using DK.DbMaintenance.Contracts;

namespace Belvinix.Core.Data.Access.Example
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: DbMaintenanceExample <server connection string> [database] [purge before yyyy-MM-dd]");
				return 2;
			}

			var catalog  = new AssemblyCatalog(typeof(DbMaintenance.SkiDbMaintenance).Assembly);
			var provider = new CompositionContainer(catalog).GetExportedValue<IDbMaintenanceProvider>();
			var name     = args.Length > 1 ? args[1] : provider.NewDatabaseName.ToLowerInvariant();
			var before   = args.Length > 2 ? DateTime.Parse(args[2]) : DateTime.Today.AddYears(-1);
			Console.WriteLine(provider.ProviderName);

			// the empty database, on the server of the given connection
			provider.ConnectionString = args[0];
			using (var connection = provider.GetConnection())
				Execute(connection, "CREATE DATABASE " + name);

			// its schema from the create script
			provider.ConnectionString = args[0] + ";Database=" + name;
			string version;
			var script = provider.GetInitialCreateScript(out version);
			using (var connection = provider.GetConnection())
				Execute(connection, script);
			Console.WriteLine("Создана база {0}: версия {1}, ожидается {2}", name, provider.CurrentDbVersion, provider.ExpectedDbVersion);

			// purge before the date
			string message;
			if (!provider.CanClean(out message))
			{
				Console.WriteLine(message);
				return 1;
			}
			DbManager.AddConnectionString(provider.ConnectionString);
			try
			{
				provider.Clean(DateTime.MinValue, before);
				Console.WriteLine("Данные до {0:d} удалены", before);
			}
			catch (Exception e)
			{
				Console.WriteLine("Очистка остановлена: {0}", e.Message);
				return 1;
			}
			return 0;
		}

		static void Execute(IDbConnection connection, string sql)
		{
			connection.Open();
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}
	}
}
