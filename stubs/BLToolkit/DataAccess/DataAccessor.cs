// Stand-in for BLToolkit (not served by any registry): data accessors, written from their callers.
// An accessor is created through TypeAccessor; its abstract methods marked [SqlQuery] or [SprocName] run their SQL
// (a PostgreSQL function for [SprocName]) on a new DbManager, with the method's arguments as parameters of their names;
// one with neither runs the function that GetSpName gives for the method's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Reflection;

using LinqToDB.Data;

namespace BLToolkit.DataAccess
{
	public abstract partial class DataAccessorBase
	{
		/// <summary>The stored procedure of an abstract method that names none: GetSpName of the method's name.</summary>
		internal string SpName(string actionName)
		{
			return GetSpName(TypeBuilder.TypeFactory.GetOriginalType(GetType()), actionName);
		}
	}

	public abstract class DataAccessor : DataAccessorBase
	{
		public static T CreateInstance<T>() where T : DataAccessor
		{
			return TypeAccessor<T>.CreateInstance();
		}

		/// <summary>The accessor works on the given DbManager and leaves it open.</summary>
		public static T CreateInstance<T>(DbManager db) where T : DataAccessor
		{
			return CreateInstance<T>(db, false);
		}

		public static T CreateInstance<T>(DbManager db, bool dispose) where T : DataAccessor
		{
			var da = CreateInstance<T>();
			da.SetDbManager(db, dispose);
			return da;
		}

		public static DataAccessor CreateInstance(Type type)
		{
			return (DataAccessor)TypeAccessor.CreateInstance(type);
		}

		public static DataAccessor CreateInstance(Type type, DbManager db)
		{
			var da = CreateInstance(type);
			da.SetDbManager(db, false);
			return da;
		}
	}

	public abstract class DataAccessor<T, TA> : DataAccessor where TA : DataAccessor<T, TA>
	{
		public static TA CreateInstance()
		{
			return TypeAccessor<TA>.CreateInstance();
		}

		public static TA CreateInstance(DbManager db)
		{
			return CreateInstance<TA>(db);
		}
	}

	/// <summary>The SQL text that an abstract accessor method runs.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class SqlQueryAttribute : InterceptorAttribute
	{
		public SqlQueryAttribute(string sqlText) : base(typeof(SqlCommandInterceptor), InterceptType.AfterCall)
		{
			SqlText = sqlText;
		}

		public string SqlText { get; set; }
	}

	/// <summary>The stored procedure (PostgreSQL function) that an abstract accessor method calls.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class SprocNameAttribute : InterceptorAttribute
	{
		public SprocNameAttribute(string name) : base(typeof(SqlCommandInterceptor), InterceptType.AfterCall)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	/// <summary>A member that the database fills: not written on insert (OnInsert) or on update (OnUpdate). On a class: the member FieldName.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class NonUpdatableAttribute : Attribute
	{
		public NonUpdatableAttribute()
		{
			OnInsert = true;
			OnUpdate = true;
		}

		public bool OnInsert { get; set; }
		public bool OnUpdate { get; set; }
		public string FieldName { get; set; }
	}

	sealed class SqlCommandInterceptor : Interceptor
	{
		protected override void AfterCall(InterceptCallInfo info)
		{
			var method = info.CallMethodInfo.MethodInfo;
			var ps     = method.GetParameters();
			// a DbManager argument is the connection to run on; out arguments are the function's result columns
			var dbArg  = ps.Select((p, i) => info.ParameterValues[i]).OfType<DbManager>().FirstOrDefault();
			var ins    = ps.Select((p, i) => new { p, i }).Where(x => !typeof(DbManager).IsAssignableFrom(x.p.ParameterType) && !x.p.IsOut).ToList();
			var outs   = ps.Select((p, i) => new { p, i }).Where(x => x.p.IsOut).ToList();
			var args   = ins.Select(x => new DataParameter(x.p.Name, ToDb(info.ParameterValues[x.i]))).ToArray();
			var query  = (SqlQueryAttribute)Attribute.GetCustomAttribute(method, typeof(SqlQueryAttribute));
			var sql    = query != null
				? query.SqlText
				: "SELECT * FROM " + SprocName(method, info.Object as DataAccessorBase) + "(" + string.Join(", ", ins.Select(x => "@" + x.p.Name)) + ")";

			// the accessor's own DbManager (DataAccessor.CreateInstance(db)) when no DbManager argument is given
			var da = info.Object as DataAccessorBase;
			var db = dbArg ?? (da != null ? da.GetDbManager() : new DbManager());
			try
			{
				var type = method.ReturnType;
				if (outs.Count > 0 || type == typeof(System.Data.DataTable))
				{
					var table = new System.Data.DataTable();
					using (var reader = db.ExecuteReader(sql, args))
						table.Load(reader.Reader);
					if (type == typeof(System.Data.DataTable))
						info.ReturnValue = table;
					for (var i = 0; i < outs.Count && table.Rows.Count > 0; i++)
					{
						var v = table.Rows[0][i];
						info.ParameterValues[outs[i].i] = v == DBNull.Value ? null : Convert.ChangeType(v, outs[i].p.ParameterType.GetElementType());
					}
				}
				else if (type == typeof(void))
					db.Execute(sql, args);
				else if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
				{
					var item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
					foreach (var o in (IEnumerable)QueryMethod.MakeGenericMethod(TypeAccessor.GetAccessor(item).Type).Invoke(null, new object[] { db, sql, args }))
						list.Add(o);
					info.ReturnValue = type.IsArray ? list.GetType().GetMethod("ToArray").Invoke(list, null) : list;
				}
				else
					info.ReturnValue = ExecuteMethod.MakeGenericMethod(type).Invoke(null, new object[] { db, sql, args });
			}
			finally
			{
				if (dbArg == null && (da == null || da.DisposeDbManager))
					db.Dispose();
			}
		}

		static object ToDb(object value)
		{
			return value != null && value.GetType().IsEnum ? System.Convert.ToInt32(value) : value;
		}

		/// <summary>[SprocName] of the method, or the accessor's name for the method (GetSpName) where it has none.</summary>
		static string SprocName(MethodInfo method, DataAccessorBase da)
		{
			var sproc = (SprocNameAttribute)Attribute.GetCustomAttribute(method, typeof(SprocNameAttribute));
			return sproc != null ? sproc.Name : da.SpName(method.Name);
		}

		static List<T> QueryList<T>(DbManager db, string sql, DataParameter[] args)
		{
			return db.Query<T>(sql, args).ToList();
		}

		static T ExecuteScalar<T>(DbManager db, string sql, DataParameter[] args)
		{
			return db.Execute<T>(sql, args);
		}

		static readonly MethodInfo QueryMethod   = typeof(SqlCommandInterceptor).GetMethod("QueryList", BindingFlags.Static | BindingFlags.NonPublic);
		static readonly MethodInfo ExecuteMethod = typeof(SqlCommandInterceptor).GetMethod("ExecuteScalar", BindingFlags.Static | BindingFlags.NonPublic);
	}
}
