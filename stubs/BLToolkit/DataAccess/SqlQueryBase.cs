// Stand-in for BLToolkit (not served by any registry): the SQL text builders of SqlQuery (SqlQueryBase, SqlQueryInfo)
// and the accessor base members they use, written from their callers (004 SqlQueryEx, 006 AutoIncrQuery, GlobalIdQuery,
// TypableStockAccessorBase, AccountStockAccessorBase). The columns of a type are those of its linq2db mapping
// (BLToolkit.Mapping.MetadataReader); SQL texts are built once per type and action and kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Reflection.Extension;

namespace BLToolkit.DataAccess
{
	public abstract partial class DataAccessorBase
	{
		DbManager _dbManager;

		protected DataAccessorBase()
		{
		}

		protected DataAccessorBase(DbManager dbManager)
		{
			SetDbManager(dbManager, false);
		}

		internal void SetDbManager(DbManager dbManager, bool dispose)
		{
			_dbManager       = dbManager;
			DisposeDbManager = dispose;
		}

		/// <summary>The accessor's own DbManager (a new one on each call when none was given).</summary>
		public DbManager DbManager
		{
			get { return _dbManager ?? (_dbManager = new DbManager()); }
		}

		public bool DisposeDbManager { get; set; } = true;

		public virtual DbManager GetDbManager()
		{
			return _dbManager ?? new DbManager();
		}

		public virtual void Dispose(DbManager dbManager)
		{
			if (dbManager != null && DisposeDbManager)
				dbManager.Dispose();
		}

		public MappingSchema MappingSchema
		{
			get { return MappingSchema.Default; }
		}

		public ExtensionList Extensions { get; set; } = new ExtensionList();

		public virtual string GetTableName(Type type)
		{
			return MappingSchema.Default.GetEntityDescriptor(TypeBuilder.TypeFactory.GetType(type)).Name.Name;
		}

		/// <summary>
		/// Returns actionName unchanged and ignores type; BLToolkit's accessor builds the procedure
		/// name from the type name and the action name.
		/// </summary>
		protected virtual string GetSpName(Type type, string actionName)
		{
			return actionName;
		}

		public void BeginTransaction()
		{
			DbManager.BeginTransaction();
		}

		public void CommitTransaction()
		{
			DbManager.CommitTransaction();
		}

		public void RollbackTransaction()
		{
			DbManager.RollbackTransaction();
		}
	}

	public class SqlQueryParameterInfo
	{
		public string ParameterName { get; set; }
		public string FieldName     { get; set; }
		internal MemberMapper MemberMapper;
	}

	/// <summary>The SQL text of one action on one type and its parameters (read from an object's members or from key values).</summary>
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
			var p = new SqlQueryParameterInfo { ParameterName = parameterName, FieldName = fieldName, MemberMapper = ObjectMapper[fieldName] };
			_parameters.Add(p);
			return p;
		}

		/// <summary>Parameters from the members of obj.</summary>
		public IDbDataParameter[] GetParameters(DbManager db, object obj)
		{
			if (obj != null && !ObjectType.IsInstanceOfType(obj))
				return GetParameters(db, new[] { obj });
			// an object of a subtype (a FromSell pattern inserted as a TimePattern) is read through its own type's columns
			var own = obj == null || ObjectMapper.TypeAccessor.Type.IsInstanceOfType(obj) ? null : Map.GetObjectMapper(obj.GetType());
			return _parameters.Select(p => db.Parameter(p.ParameterName, ToDb((own == null ? p.MemberMapper : own[p.FieldName]).GetValue(obj)))).ToArray();
		}

		/// <summary>Parameters from key values, in the order of the parameters.</summary>
		public IDbDataParameter[] GetParameters(DbManager db, object[] key)
		{
			return _parameters.Select((p, i) => db.Parameter(p.ParameterName, ToDb(key[i]))).ToArray();
		}

		static object ToDb(object value)
		{
			return value != null && value.GetType().IsEnum ? System.Convert.ToInt32(value) : value;
		}
	}

	public abstract class SqlQueryBase : DataAccessorBase
	{
		static readonly Dictionary<string, SqlQueryInfo> _queries = new Dictionary<string, SqlQueryInfo>();

		protected SqlQueryBase()
		{
		}

		protected SqlQueryBase(DbManager dbManager) : base(dbManager)
		{
		}

		protected SqlQueryBase(ExtensionList extensions)
		{
			Extensions = extensions;
		}

		public virtual SqlQueryInfo GetSqlQueryInfo(DbManager db, Type type, string actionName)
		{
			var key = GetType().FullName + "$" + actionName + "$" + type.FullName;
			SqlQueryInfo info;
			lock (_queries)
				if (_queries.TryGetValue(key, out info))
					return info;
			info = CreateSqlText(db, type, actionName);
			lock (_queries)
				_queries[key] = info;
			return info;
		}

		protected virtual SqlQueryInfo CreateSqlText(DbManager db, Type type, string actionName)
		{
			switch (actionName)
			{
				case "SelectByKey": return CreateSelectByKeySqlText(db, type);
				case "SelectAll":   return CreateSelectAllSqlText  (db, type);
				case "Insert":      return CreateInsertSqlText     (db, type, -1);
				case "Update":      return CreateUpdateSqlText     (db, type, -1);
				case "Delete":      return CreateDeleteSqlText     (db, type, -1);
			}
			throw new DataAccessException(string.Format("Unknown action '{0}'.", actionName));
		}

		protected SqlQueryInfo CreateSelectByKeySqlText(DbManager db, Type type)
		{
			var info = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
			var sb   = new StringBuilder("SELECT\n");
			AppendSelectFieldList(sb, db, info);
			sb.Append("FROM\n\t");
			AppendTableName(sb, db, type);
			sb.Append("\n");
			AddWherePK(db, info, sb, -1);
			info.QueryText = sb.ToString();
			return info;
		}

		protected SqlQueryInfo CreateSelectAllSqlText(DbManager db, Type type)
		{
			var info = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
			var sb   = new StringBuilder("SELECT\n");
			AppendSelectFieldList(sb, db, info);
			sb.Append("FROM\n\t");
			AppendTableName(sb, db, type);
			info.QueryText = sb.ToString();
			return info;
		}

		void AppendSelectFieldList(StringBuilder sb, DbManager db, SqlQueryInfo info)
		{
			sb.Append(string.Join(",\n", GetFieldList(info.ObjectMapper).Select(m => "\t" + db.DataProvider.Convert(m.Name, ConvertType.NameToQueryField))));
			sb.Append("\n");
		}

		protected SqlQueryInfo CreateInsertSqlText(DbManager db, Type type, int nParameter)
		{
			var info   = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
			var fields = GetFieldList(info.ObjectMapper).Where(m => !m.Column.SkipOnInsert && !m.Column.IsIdentity).ToList();
			var sb     = new StringBuilder("INSERT INTO ");
			AppendTableName(sb, db, type);
			sb.Append(" (\n").Append(string.Join(",\n", fields.Select(m => "\t" + db.DataProvider.Convert(m.Name, ConvertType.NameToQueryField))));
			sb.Append("\n) VALUES (\n").Append(string.Join(",\n", fields.Select(m => "\t" + info.AddParameter(db.DataProvider.Convert(m.Name + "_P", ConvertType.NameToQueryParameter).ToString(), m.Name).ParameterName)));
			sb.Append("\n)");
			info.QueryText = sb.ToString();
			return info;
		}

		protected SqlQueryInfo CreateUpdateSqlText(DbManager db, Type type, int nParameter)
		{
			var info   = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
			var fields = GetFieldList(info.ObjectMapper).Where(m => !m.Column.SkipOnUpdate && !m.Column.IsIdentity && !GetKeyFieldList(db, type).Contains(m)).ToList();
			var sb     = new StringBuilder("UPDATE\n\t");
			AppendTableName(sb, db, type);
			sb.Append("\nSET\n").Append(string.Join(",\n", fields.Select(m => "\t" + db.DataProvider.Convert(m.Name, ConvertType.NameToQueryField) + " = "
				+ info.AddParameter(db.DataProvider.Convert(m.Name + "_P", ConvertType.NameToQueryParameter).ToString(), m.Name).ParameterName)));
			sb.Append("\n");
			AddWherePK(db, info, sb, -1);
			info.QueryText = sb.ToString();
			return info;
		}

		protected SqlQueryInfo CreateDeleteSqlText(DbManager db, Type type, int nParameter)
		{
			var info = new SqlQueryInfo(db.MappingSchema.GetObjectMapper(type));
			var sb   = new StringBuilder("DELETE FROM\n\t");
			AppendTableName(sb, db, type);
			sb.Append("\n");
			AddWherePK(db, info, sb, -1);
			info.QueryText = sb.ToString();
			return info;
		}

		protected void AddWherePK(DbManager db, SqlQueryInfo query, StringBuilder sb, int nParameter)
		{
			sb.Append("WHERE\n");
			var keys = GetKeyFieldList(db, query.ObjectType);
			if (keys.Length == 0)
				throw new DataAccessException(string.Format("No primary key field(s) in the type '{0}'.", query.ObjectType.FullName));
			sb.Append(string.Join(" AND\n", keys.Select(m => "\t" + db.DataProvider.Convert(m.Name, ConvertType.NameToQueryField) + " = "
				+ query.AddParameter(db.DataProvider.Convert(m.Name + "_W", ConvertType.NameToQueryParameter).ToString(), m.Name).ParameterName)));
			sb.Append("\n");
		}

		protected void AppendTableName(StringBuilder sb, DbManager db, Type type)
		{
			sb.Append(db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));
		}

		protected virtual MemberMapper[] GetFieldList(ObjectMapper om)
		{
			return om.Columns.ToArray();
		}

		protected MemberMapper[] GetKeyFieldList(DbManager db, Type type)
		{
			// [PrimaryKey] of the member (a class-level MapField may rename its column)
			return db.MappingSchema.GetObjectMapper(type).Columns
				.Where(m => m.Column.IsPrimaryKey || m.MemberName.IndexOf('.') < 0 && m.MemberAccessor.GetAttribute<PrimaryKeyAttribute>() != null).ToArray();
		}
	}

	/// <summary>CRUD of any mapped type by the SQL texts of SqlQueryBase.</summary>
	public class SqlQuery : SqlQueryBase
	{
		public SqlQuery()
		{
		}

		public SqlQuery(DbManager dbManager) : base(dbManager)
		{
		}

		public SqlQuery(DbManager dbManager, bool dispose) : base(dbManager)
		{
			DisposeDbManager = dispose;
		}

		public SqlQuery(ExtensionList extensions)
		{
			Extensions = extensions;
		}

		public virtual T SelectByKey<T>(DbManager db, params object[] keys)
		{
			return (T)SelectByKey(db, typeof(T), keys);
		}

		public virtual object SelectByKey(Type type, params object[] keys)
		{
			return Run(db => SelectByKey(db, type, keys));
		}

		public virtual ArrayList SelectAll(Type type)
		{
			return Run(db => SelectAll(db, type));
		}

		public virtual object SelectByKey(DbManager db, Type type, params object[] keys)
		{
			var query = GetSqlQueryInfo(db, type, "SelectByKey");
			return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteObject(type);
		}

		public virtual List<T> SelectAll<T>()
		{
			return Run(db => SelectAll<T>(db));
		}

		public virtual List<T> SelectAll<T>(DbManager db)
		{
			return SelectAll(db, typeof(T)).Cast<T>().ToList();
		}

		public virtual L SelectAll<L, T>(DbManager db, L list) where L : IList<T>
		{
			foreach (var o in SelectAll(db, typeof(T)))
				list.Add((T)o);
			return list;
		}

		public virtual ArrayList SelectAll(DbManager db, Type type)
		{
			var query = GetSqlQueryInfo(db, type, "SelectAll");
			return db.SetCommand(query.QueryText).ExecuteList(type);
		}

		public virtual int Insert(DbManager db, object obj)
		{
			var query = GetSqlQueryInfo(db, obj.GetType(), "Insert");
			return db.SetCommand(query.QueryText, query.GetParameters(db, obj)).ExecuteNonQuery();
		}

		public virtual int Insert(object obj)
		{
			return Run(db => Insert(db, obj));
		}

		public virtual int Update(DbManager db, object obj)
		{
			var query = GetSqlQueryInfo(db, obj.GetType(), "Update");
			return db.SetCommand(query.QueryText, query.GetParameters(db, obj)).ExecuteNonQuery();
		}

		public virtual int Update(object obj)
		{
			return Run(db => Update(db, obj));
		}

		public virtual int Delete(DbManager db, object obj)
		{
			var query = GetSqlQueryInfo(db, obj.GetType(), "Delete");
			return db.SetCommand(query.QueryText, query.GetParameters(db, obj)).ExecuteNonQuery();
		}

		public virtual int Delete(object obj)
		{
			return Run(db => Delete(db, obj));
		}

		internal R Run<R>(Func<DbManager, R> action)
		{
			var db = GetDbManager();
			try
			{
				return action(db);
			}
			finally
			{
				Dispose(db);
			}
		}
	}

	public class DataAccessException : Exception
	{
		public DataAccessException(string message) : base(message)
		{
		}
	}
}

namespace BLToolkit.Reflection.Extension
{
	/// <summary>
	/// Empty in this stub; BLToolkit's ExtensionList holds the type extensions by name.
	/// </summary>
	public class ExtensionList
	{
	}

	public class TypeExtension
	{
		/// <summary>
		/// Ignores both arguments and always returns a new, empty extension; BLToolkit looks the
		/// type up in the list.
		/// </summary>
		public static TypeExtension GetTypeExtension(Type type, ExtensionList typeExtensions)
		{
			return new TypeExtension();
		}
	}
}

namespace BLToolkit.Reflection.MetadataProvider
{
	using BLToolkit.DataAccess;
	using BLToolkit.Reflection.Extension;

	/// <summary>The mapping attributes of a member (NonUpdatable/Identity, PrimaryKey).</summary>
	public class MetadataProviderBase
	{
		public virtual NonUpdatableAttribute GetNonUpdatableAttribute(Type type, TypeExtension typeExt, MemberAccessor member, out bool isSet)
		{
			var attr = member.GetAttribute<NonUpdatableAttribute>();
			if (attr == null && member.GetAttribute<IdentityAttribute>() != null)
				attr = new NonUpdatableAttribute();
			isSet = attr != null;
			return attr;
		}

		/// <summary>
		/// Always returns -1 and reports only whether [PrimaryKey] is present; BLToolkit returns
		/// the order given on the attribute.
		/// </summary>
		public virtual int GetPrimaryKeyOrder(Type type, TypeExtension typeExt, MemberAccessor member, out bool isSet)
		{
			isSet = member.GetAttribute<PrimaryKeyAttribute>() != null;
			return -1;
		}
	}
}
