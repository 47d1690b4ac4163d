// Stand-in for BLToolkit (not served by any registry): DbManager's command API (SetCommand/SetSpCommand, Parameter,
// Execute*, transactions, InitCommand), written from the callers in 004/006. Commands run through linq2db on the
// same connection; a stored procedure is a PostgreSQL function (SELECT * FROM name(@p...)).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using BLToolkit.Data.DataProvider;
using BLToolkit.Reflection;

using LinqToDB;
using LinqToDB.Data;

using Npgsql;

namespace BLToolkit.Data
{
	public class InitCommandEventArgs : EventArgs
	{
		public IDbCommand Command { get; internal set; }
	}

	public partial class DbManager
	{
		string          _commandText;
		DataParameter[] _parameters = new DataParameter[0];

		/// <summary>A DbManager on the database of the given connection (its connection string).</summary>
		public DbManager(IDbConnection connection) : base(OptionsFor(connection.ConnectionString))
		{
		}

		/// <summary>A DbManager on the given connection string (the ConfigurationString of another DbManager).</summary>
		public DbManager(string configurationString) : base(OptionsFor(configurationString))
		{
		}

		// Identifiers are written unquoted (PostgreSQL folds them to lower case, as in the code's own SQL), quoted only
		// where PostgreSQL needs it (reserved words such as "Group"). The connections take no part in an ambient
		// System.Transactions transaction (Mono's WCF leaves one on the thread): the code uses DbManager's own transactions.
		// LINQ comparisons keep SQL's NULLs (a NULL column equals and differs from no value), a null parameter is IS NULL.
		static DataOptions OptionsFor(string connectionString)
		{
			return new DataOptions()
				.UsePostgreSQL(new NpgsqlConnectionStringBuilder(connectionString) { Enlist = false }.ConnectionString, o => new LinqToDB.DataProvider.PostgreSQL.PostgreSQLOptions(o.BulkCopyType, o.NormalizeTimestampData, LinqToDB.DataProvider.PostgreSQL.PostgreSQLIdentifierQuoteMode.Needed))
				.UseMappingSchema(Mapping.MappingSchema.Default)
				.UseCompareNulls(CompareNulls.LikeSqlExceptParameters)
				.UseInterceptor(new ObjectFactoryInterceptor())
				.UseInterceptor(new AbstractTypeInterceptor())
				.UseInterceptor(new PathKeyInterceptor())
				.UseInterceptor(new AssociationInterceptor())
				.UseInterceptor(new ObjectFactoryQueryInterceptor());
		}

		public string ConfigurationString
		{
			get { return ConnectionString; }
		}

		/// <summary>Raised before each command runs (callers set its timeout).</summary>
		public event EventHandler<InitCommandEventArgs> InitCommand;

		public new DataProviderBase DataProvider
		{
			get { return DataProviderBase.Instance; }
		}

		public int Update<T>(T obj) where T : class
		{
			return LinqToDB.DataExtensions.Update(this, obj);
		}

		public int Delete<T>(T obj) where T : class
		{
			return LinqToDB.DataExtensions.Delete(this, obj);
		}

		public IDbDataParameter Parameter(string parameterName, object value)
		{
			// the name as given ("@Amount"), as callers find their parameters by it (SetCommand drops the prefix)
			return new NpgsqlParameter(parameterName, value ?? DBNull.Value);
		}

		public DbManager SetCommand(string commandText, params IDbDataParameter[] commandParameters)
		{
			_commandText = commandText;
			_parameters  = (commandParameters ?? new IDbDataParameter[0]).Where(p => p != null)
				.Select(p => new DataParameter(p.ParameterName.TrimStart('@', ':'), p.Value == DBNull.Value ? null : p.Value)).ToArray();
			return this;
		}

		/// <summary>A stored procedure (a PostgreSQL function) with the given parameters in their order.</summary>
		public DbManager SetSpCommand(string spName, params object[] parameterValues)
		{
			var ps = (parameterValues ?? new object[0]).Select((v, i) => v as IDbDataParameter ?? new NpgsqlParameter("p" + i, v ?? DBNull.Value)).ToArray();
			return SetCommand("SELECT * FROM " + spName + "(" + string.Join(", ", ps.Select(p => "@" + p.ParameterName.TrimStart('@', ':'))) + ")", ps);
		}

		void RaiseInitCommand()
		{
			if (InitCommand != null)
				InitCommand(this, new InitCommandEventArgs { Command = new NpgsqlCommand() });
		}

		public int ExecuteNonQuery()
		{
			RaiseInitCommand();
			return this.Execute(_commandText, _parameters);
		}

		public T ExecuteScalar<T>()
		{
			RaiseInitCommand();
			return this.Execute<T>(_commandText, _parameters);
		}

		public object ExecuteScalar()
		{
			return ExecuteScalar<object>();
		}

		public List<T> ExecuteScalarList<T>()
		{
			RaiseInitCommand();
			return this.Query<T>(_commandText, _parameters).ToList();
		}

		public List<T> ExecuteList<T>()
		{
			RaiseInitCommand();
			return ReadList(typeof(T)).Cast<T>().ToList();
		}

		/// <summary>
		/// The rows as objects of the type; the rows that the type's object factory turns into a derived type are read again as
		/// that type, since a query into the base reads only the base's columns (the Code of a card among a client's stocks).
		/// </summary>
		List<object> ReadList(Type type)
		{
			Func<Type, string, DataParameter[], IEnumerable<object>> query = (t, sql, ps) => ((IEnumerable)QueryMethod.MakeGenericMethod(t).Invoke(null, new object[] { this, sql, ps })).Cast<object>();
			var baseType = TypeAccessor.GetAccessor(type).Type;
			var rows = query(baseType, _commandText, _parameters).Select(o => ObjectFactoryInterceptor.Create(o, type)).ToList();
			foreach (var derived in rows.Select(o => o.GetType()).Where(t => t != baseType && t.GetProperty("Id") != null).Distinct().ToList())
			{
				var id   = derived.GetProperty("Id");
				// only its own rows (a column that types share, as the ExtendedData of categories, holds each type's own value)
				var ids  = rows.Where(o => o.GetType() == derived).Select(o => id.GetValue(o, null)).Distinct().ToList();
				var keys = Array.CreateInstance(id.PropertyType, ids.Count);
				for (var i = 0; i < ids.Count; i++)
					keys.SetValue(ids[i], i);
				var idColumn = Mapping.MappingSchema.Default.GetEntityDescriptor(derived).Columns.First(c => c.MemberName == "Id").ColumnName;
				var sql  = "SELECT * FROM (" + _commandText + ") AS r WHERE r." + DataProvider.Convert(idColumn, ConvertType.NameToQueryField) + " = ANY(@ids_)";
				var full = query(derived, sql, _parameters.Concat(new[] { new DataParameter("ids_", keys) }).ToArray()).GroupBy(o => id.GetValue(o, null)).ToDictionary(g => g.Key, g => g.First());
				for (var i = 0; i < rows.Count; i++)
				{
					object row;
					if (rows[i].GetType() == derived && full.TryGetValue(id.GetValue(rows[i], null), out row))
						rows[i] = row;
				}
			}
			return rows;
		}

		public L ExecuteList<L, T>(L list) where L : IList<T>
		{
			foreach (var o in ExecuteList(typeof(T)))
				list.Add((T)o);
			return list;
		}

		public ArrayList ExecuteList(Type type)
		{
			RaiseInitCommand();
			return new ArrayList(ReadList(type));
		}

		public T ExecuteObject<T>()
		{
			return ExecuteList<T>().FirstOrDefault();
		}

		public object ExecuteObject(Type type)
		{
			return ExecuteList(type).Cast<object>().FirstOrDefault();
		}

		public DataTable ExecuteDataTable()
		{
			RaiseInitCommand();
			var table = new DataTable();
			using (var reader = this.ExecuteReader(_commandText, _parameters))
				table.Load(reader.Reader);
			return table;
		}

		static List<T> QueryList<T>(DbManager db, string sql, DataParameter[] args)
		{
			return db.Query<T>(sql, args).ToList();
		}

		static readonly MethodInfo QueryMethod = typeof(DbManager).GetMethod("QueryList", BindingFlags.Static | BindingFlags.NonPublic);
	}
}

namespace BLToolkit.Data.DataProvider
{
	public enum ConvertType
	{
		NameToQueryField,
		NameToQueryFieldAlias,
		NameToQueryTable,
		NameToQueryTableAlias,
		NameToQueryParameter,
		NameToCommandParameter,
		NameToSprocParameter,
		ParameterToName,
	}

	/// <summary>The PostgreSQL provider: names are written unquoted (lower case in the database) but for reserved words, parameters as @name.</summary>
	public class DataProviderBase
	{
		internal static readonly DataProviderBase Instance = new DataProviderBase();

		public string Name       { get { return "PostgreSQL"; } }
		public string UniqueName { get { return "PostgreSQL"; } }

		public object Convert(object value, ConvertType convertType)
		{
			switch (convertType)
			{
				case ConvertType.NameToQueryParameter:
				case ConvertType.NameToCommandParameter:
				case ConvertType.NameToSprocParameter:
					return "@" + value;
				case ConvertType.ParameterToName:
					return value.ToString().TrimStart('@');
				case ConvertType.NameToQueryField:
				case ConvertType.NameToQueryTable:
					// as linq2db writes them: a reserved word quoted (the create script names these tables and columns so),
					// others unquoted
					return LinqToDB.Internal.DataProvider.ReservedWords.IsReserved(value.ToString(), "PostgreSQL") ? "\"" + value + "\"" : value;
			}
			return value;
		}
	}
}
