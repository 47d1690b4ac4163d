// Stand-in for BLToolkit (not served by any registry): the data provider of a DbManager, written from its callers.
// The provider is PostgreSQL (Name "PostgreSQL"); names are written the way linq2db writes them (unquoted, quoted
// only where PostgreSQL needs it), parameters as @name.
using System;

using LinqToDB.Data;

namespace BLToolkit.Data.DataProvider
{
	public enum ConvertType
	{
		NameToQueryParameter,
		NameToQueryField,
		NameToQueryTable,
		NameToQueryTableAlias,
	}

	public class DataProviderBase
	{
		readonly DataConnection _connection;

		public DataProviderBase(DataConnection connection)
		{
			_connection = connection;
		}

		public string Name       { get { return "PostgreSQL"; } }
		public string UniqueName { get { return "PostgreSQL"; } }

		public object Convert(object value, ConvertType convertType)
		{
			var name = System.Convert.ToString(value);
			if (convertType == ConvertType.NameToQueryParameter)
				return "@" + name;
			var builder = _connection.DataProvider.CreateSqlBuilder(_connection.MappingSchema, _connection.Options);
			return builder.ConvertInline(name, (LinqToDB.Internal.SqlProvider.ConvertType)Enum.Parse(typeof(LinqToDB.Internal.SqlProvider.ConvertType), convertType.ToString()));
		}
	}
}
