// Stand-in for BLToolkit (not served by any registry): the LINQ members that the data accessors (006) use, written from
// their callers: SQL functions (translated through linq2db's own), CompiledQuery (the query is built on each call),
// GetTable on any data context, and DbManager as a data context.
using System;
using System.Linq.Expressions;

using LinqToDB;
using LinqToDB.Mapping;

namespace BLToolkit.Data.Linq
{
	public static partial class Sql
	{
		/// <summary>The same values as linq2db's date parts.</summary>
		public enum DateParts
		{
			Year, Quarter, Month, DayOfYear, Day, Week, WeekDay, Hour, Minute, Second, Millisecond,
		}

		[ExpressionMethod(nameof(LikeImpl))]
		public static bool Like(string matchExpression, string pattern)
		{
			return LinqToDB.Sql.Like(matchExpression, pattern);
		}

		static Expression<Func<string, string, bool>> LikeImpl()
		{
			return (m, p) => LinqToDB.Sql.Like(m, p);
		}

		[ExpressionMethod(nameof(DateDiffImpl))]
		public static int? DateDiff(DateParts part, DateTime? startDate, DateTime? endDate)
		{
			return LinqToDB.Sql.DateDiff((LinqToDB.Sql.DateParts)part, startDate, endDate);
		}

		static Expression<Func<DateParts, DateTime?, DateTime?, int?>> DateDiffImpl()
		{
			return (p, s, e) => LinqToDB.Sql.DateDiff((LinqToDB.Sql.DateParts)p, s, e);
		}

		[ExpressionMethod(nameof(DateAddImpl))]
		public static DateTime? DateAdd(DateParts part, double? number, DateTime? date)
		{
			return LinqToDB.Sql.DateAdd((LinqToDB.Sql.DateParts)part, number, date);
		}

		static Expression<Func<DateParts, double?, DateTime?, DateTime?>> DateAddImpl()
		{
			return (p, n, d) => LinqToDB.Sql.DateAdd((LinqToDB.Sql.DateParts)p, n, d);
		}

		[LinqToDB.Sql.Property("CURRENT_TIMESTAMP", ServerSideOnly = true, CanBeNull = false)]
		public static DateTime CurrentTimestamp2
		{
			get { throw new InvalidOperationException("Sql.CurrentTimestamp2 runs on the server only."); }
		}
	}

	public static class CompiledQuery
	{
		public static Func<TDC, TResult> Compile<TDC, TResult>(Expression<Func<TDC, TResult>> query)
		{
			return query.Compile();
		}

		public static Func<TDC, T1, TResult> Compile<TDC, T1, TResult>(Expression<Func<TDC, T1, TResult>> query)
		{
			return query.Compile();
		}

		public static Func<TDC, T1, T2, TResult> Compile<TDC, T1, T2, TResult>(Expression<Func<TDC, T1, T2, TResult>> query)
		{
			return query.Compile();
		}

		public static Func<TDC, T1, T2, T3, TResult> Compile<TDC, T1, T2, T3, TResult>(Expression<Func<TDC, T1, T2, T3, TResult>> query)
		{
			return query.Compile();
		}
	}

	public static class Extensions
	{
		public static int Insert<T>(IDataContext dataContext, T obj) where T : class
		{
			return LinqToDB.DataExtensions.Insert(dataContext, obj);
		}
	}

	public static class DataContextTableExtensions
	{
		public static object InsertWithIdentity<T>(this ITable<T> target, Expression<Func<T>> setter) where T : notnull
		{
			return LinqToDB.LinqExtensions.InsertWithIdentity(target, setter);
		}

		/// <summary>The table of T on any data context (for an abstract T the table of its generated class).</summary>
		public static ITable<T> GetTable<T>(this IDataContext dataContext) where T : class
		{
			return DbManager.GetTable<T>(dataContext);
		}
	}
}

namespace BLToolkit.Data
{
	public partial class DbManager : Linq.IDataContext
	{
	}
}
