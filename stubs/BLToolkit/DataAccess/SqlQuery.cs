// Stand-in for BLToolkit (not served by any registry): SqlQuery, the SQL text builder of the mapped classes, written
// from its callers. It builds the statements (SelectAll, SelectByKey) from the mapping (table, key and field names)
// and runs them on a DbManager; subclasses add statements of their own through CreateSqlText.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using BLToolkit.Mapping;
using BLToolkit.Reflection.Extension;

using LinqToDB.Data;

namespace BLToolkit.DataAccess
{
	public class SqlQuery<T> where T : class
	{
		public virtual int Insert(DbManager db, T obj)
		{
			return db.Insert(obj);
		}
	}

	[Serializable]
	public class DataAccessException : Exception
	{
		public DataAccessException(string message) : base(message) { }
	}

	public class SqlQueryParameterInfo
	{
		public string ParameterName { get; set; }
		public string FieldName     { get; set; }
	}

	/// <summary>A statement and its parameters (in the order of the values that GetParameters takes).</summary>
	public class SqlQueryInfo
	{
		readonly List<SqlQueryParameterInfo> _parameters = new List<SqlQueryParameterInfo>();

		public SqlQueryInfo(ObjectMapper objectMapper)
		{
			ObjectMapper = objectMapper;
		}

		public ObjectMapper ObjectMapper { get; private set; }
		public Type         ObjectType   { get { return ObjectMapper.TypeAccessor.OriginalType; } }
		public string       QueryText    { get; set; }

		public SqlQueryParameterInfo AddParameter(string parameterName, string fieldName)
		{
			var p = new SqlQueryParameterInfo { ParameterName = parameterName, FieldName = fieldName };
			_parameters.Add(p);
			return p;
		}

		public DataParameter[] GetParameters(DbManager db, object[] key)
		{
			if (key.Length != _parameters.Count)
				throw new DataAccessException("Parameter list does match key list.");
			return _parameters.Select((p, i) => new DataParameter(p.ParameterName.TrimStart('@', ':'), key[i])).ToArray();
		}
	}

	public abstract class SqlQueryBase : DataAccessorBase
	{
		static readonly Dictionary<string, SqlQueryInfo> _queries = new Dictionary<string, SqlQueryInfo>();

		public ExtensionList Extensions { get; set; }

		/// <summary>The statement of an action for a type, built once (CreateSqlText) and kept.</summary>
		public virtual SqlQueryInfo GetSqlQueryInfo(DbManager db, Type type, string actionName)
		{
			var key = GetType().FullName + "$" + type.FullName + "$" + actionName + "$" + db.DataProvider.UniqueName;
			lock (_queries)
			{
				SqlQueryInfo query;
				if (!_queries.TryGetValue(key, out query))
					_queries.Add(key, query = CreateSqlText(db, type, actionName));
				return query;
			}
		}

		protected virtual SqlQueryInfo CreateSqlText(DbManager db, Type type, string actionName)
		{
			var om    = db.MappingSchema.GetObjectMapper(type);
			var query = new SqlQueryInfo(om);
			var sb    = new StringBuilder("SELECT\n");
			foreach (var mm in GetFieldList(om))
				sb.AppendFormat("\t{0},\n", db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryField));
			sb.Remove(sb.Length - 2, 1);
			sb.Append("FROM\n\t");
			AppendTableName(sb, db, type);
			switch (actionName)
			{
				case "SelectAll":
					break;
				case "SelectByKey":
					AddWherePK(db, query, sb, -1);
					break;
				default:
					throw new DataAccessException(string.Format("Unknown action '{0}'.", actionName));
			}
			query.QueryText = sb.ToString();
			return query;
		}

		public virtual string GetTableName(Type type)
		{
			var tn = (TableNameAttribute)Attribute.GetCustomAttribute(type, typeof(TableNameAttribute), true);
			return tn != null ? tn.Name : type.Name;
		}

		protected void AppendTableName(StringBuilder sb, DbManager db, Type type)
		{
			sb.Append(db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable)).AppendLine();
		}

		/// <summary>The column members: scalar members that are not [SqlIgnore].</summary>
		protected MemberMapper[] GetFieldList(ObjectMapper om)
		{
			return om.Cast<MemberMapper>().Where(mm => !mm.MapMemberInfo.SqlIgnore && Reflection.TypeHelper.IsScalar(mm.MemberAccessor.Type)).ToArray();
		}

		/// <summary>The primary key members in their order.</summary>
		protected MemberMapper[] GetKeyFieldList(DbManager db, Type type)
		{
			var om = db.MappingSchema.GetObjectMapper(type);
			return om.Cast<MemberMapper>()
				.Select(mm => new { mm, pk = mm.MemberAccessor.GetAttribute<PrimaryKeyAttribute>() })
				.Where(x => x.pk != null).OrderBy(x => x.pk.Order).Select(x => x.mm).ToArray();
		}

		/// <summary>"WHERE key = @key_W AND ..." with a parameter for each key member.</summary>
		protected void AddWherePK(DbManager db, SqlQueryInfo query, StringBuilder sb, int nParameter)
		{
			sb.Append("WHERE\n");
			var keys = GetKeyFieldList(db, query.ObjectType);
			if (keys.Length == 0)
				throw new DataAccessException(string.Format("No primary key field(s) in the type '{0}'.", query.ObjectType.FullName));
			foreach (var mm in keys)
			{
				var p = query.AddParameter(db.DataProvider.Convert(mm.Name + "_W" + (nParameter < 0 ? "" : nParameter.ToString()), ConvertType.NameToQueryParameter).ToString(), mm.Name);
				sb.AppendFormat("\t{0} = {1} AND\n", db.DataProvider.Convert(p.FieldName, ConvertType.NameToQueryField), p.ParameterName);
			}
			sb.Remove(sb.Length - 5, 5);
		}
	}

	/// <summary>Statements on the mapped classes, run on the given DbManager or on a new one.</summary>
	public class SqlQuery : SqlQueryBase
	{
		readonly DbManager _db;

		public SqlQuery()
		{
			DisposeDbManager = true;
		}

		public SqlQuery(DbManager dbManager) : this(dbManager, false)
		{
		}

		public SqlQuery(DbManager dbManager, bool dispose)
		{
			_db              = dbManager;
			DisposeDbManager = dispose;
		}

		public SqlQuery(ExtensionList extensions) : this()
		{
			Extensions = extensions;
		}

		public bool DisposeDbManager { get; set; }

		protected DbManager GetDbManager()
		{
			return _db ?? new DbManager();
		}

		public virtual object SelectByKey(DbManager db, Type type, params object[] keys)
		{
			var query = GetSqlQueryInfo(db, type, "SelectByKey");
			return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList(type).Cast<object>().FirstOrDefault();
		}

		public virtual ArrayList SelectAll(DbManager db, Type type)
		{
			var query = GetSqlQueryInfo(db, type, "SelectAll");
			return db.SetCommand(query.QueryText).ExecuteList(type);
		}

		public virtual ArrayList SelectAll(Type type)
		{
			var db = GetDbManager();
			try
			{
				return SelectAll(db, type);
			}
			finally
			{
				if (DisposeDbManager)
					db.Dispose();
			}
		}
	}
}
