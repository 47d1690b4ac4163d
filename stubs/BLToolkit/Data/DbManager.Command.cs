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

		static DataOptions OptionsFor(string connectionString)
		{
			return new DataOptions()
				.UsePostgreSQL(connectionString, o => new LinqToDB.DataProvider.PostgreSQL.PostgreSQLOptions(o.BulkCopyType, o.NormalizeTimestampData, LinqToDB.DataProvider.PostgreSQL.PostgreSQLIdentifierQuoteMode.Needed))
				.UseMappingSchema(Mapping.MappingSchema.Default)
				.UseInterceptor(new ObjectFactoryInterceptor())
				.UseInterceptor(new AbstractTypeInterceptor())
				.UseInterceptor(new PathKeyInterceptor());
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
			return ((IEnumerable)QueryMethod.MakeGenericMethod(TypeAccessor.GetAccessor(typeof(T)).Type).Invoke(null, new object[] { this, _commandText, _parameters })).Cast<object>().Select(o => (T)Create(o, typeof(T))).ToList();
		}

		/// <summary>The object of the type its factory picks; one of a derived type is read again from that type's table by
		/// its key, since the row was read with the columns of the type asked for (a paid-zone visit's LastUse among stocks).</summary>
		object Create(object o, Type type)
		{
			var obj = ObjectFactoryInterceptor.Create(o, type);
			var key = obj == o ? null : MappingSchema.GetEntityDescriptor(obj.GetType()).Columns.Where(c => c.IsPrimaryKey).ToList();
			if (key == null || key.Count != 1 || !(key[0].MemberInfo is PropertyInfo))
				return obj;
			var x     = System.Linq.Expressions.Expression.Parameter(obj.GetType(), "x");
			var value = ((PropertyInfo)key[0].MemberInfo).GetValue(obj, null);
			var where = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.Equal(
				System.Linq.Expressions.Expression.MakeMemberAccess(x, key[0].MemberInfo), System.Linq.Expressions.Expression.Constant(value, key[0].MemberType)), x);
			var table = (IQueryable)typeof(DataExtensions).GetMethod("GetTable", new[] { typeof(IDataContext) }).MakeGenericMethod(obj.GetType()).Invoke(null, new object[] { this });
			var read  = table.Provider.CreateQuery(System.Linq.Expressions.Expression.Call(typeof(Queryable), "Where", new[] { obj.GetType() }, table.Expression, System.Linq.Expressions.Expression.Quote(where)));
			return read.Cast<object>().FirstOrDefault() ?? obj;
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
			return new ArrayList(((IEnumerable)QueryMethod.MakeGenericMethod(TypeAccessor.GetAccessor(type).Type).Invoke(null, new object[] { this, _commandText, _parameters })).Cast<object>().Select(o => Create(o, type)).ToList());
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
					// as linq2db writes them: a reserved word quoted (the create script names these columns so), others unquoted
					return LinqToDB.Internal.DataProvider.ReservedWords.IsReserved(value.ToString(), "PostgreSQL") ? "\"" + value + "\"" : value;
			}
			return value;
		}
	}
}
