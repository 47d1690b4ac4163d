// Stand-in for BLToolkit (not served by any registry): data accessors, written from their callers.
// An accessor is created through TypeAccessor; its abstract methods marked [SqlQuery] or [SprocName] run their SQL
// (a PostgreSQL function for [SprocName]) on a new DbManager, with the method's arguments as parameters of their names.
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
	public abstract class DataAccessorBase
	{
	}

	public abstract class DataAccessor : DataAccessorBase
	{
		public static T CreateInstance<T>() where T : DataAccessor
		{
			return TypeAccessor<T>.CreateInstance();
		}

		/// <summary>The accessor's SQL opens its own connection (same connection string as the given DbManager).</summary>
		public static T CreateInstance<T>(DbManager db) where T : DataAccessor
		{
			return CreateInstance<T>();
		}
	}

	public abstract class DataAccessor<T, TA> : DataAccessor where TA : DataAccessor<T, TA>
	{
		public static TA CreateInstance()
		{
			return TypeAccessor<TA>.CreateInstance();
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

	/// <summary>A member that the database fills: not written on insert (OnInsert) or on update (OnUpdate).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class NonUpdatableAttribute : Attribute
	{
		public NonUpdatableAttribute()
		{
			OnInsert = true;
			OnUpdate = true;
		}

		public bool OnInsert { get; set; }
		public bool OnUpdate { get; set; }
	}

	sealed class SqlCommandInterceptor : Interceptor
	{
		protected override void AfterCall(InterceptCallInfo info)
		{
			var method = info.CallMethodInfo.MethodInfo;
			var ps     = method.GetParameters();
			var args   = ps.Select((p, i) => new DataParameter(p.Name, info.ParameterValues[i])).ToArray();
			var query  = (SqlQueryAttribute)Attribute.GetCustomAttribute(method, typeof(SqlQueryAttribute));
			var sql    = query != null
				? query.SqlText
				: "SELECT * FROM " + ((SprocNameAttribute)Attribute.GetCustomAttribute(method, typeof(SprocNameAttribute))).Name
					+ "(" + string.Join(", ", ps.Select(p => "@" + p.Name)) + ")";

			using (var db = new DbManager())
			{
				var type = method.ReturnType;
				if (type == typeof(void))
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
