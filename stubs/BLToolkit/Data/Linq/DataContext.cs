// Stand-in for BLToolkit (not served by any registry): the LINQ data context and SQL functions, written from their callers.
using System;
using System.Linq.Expressions;

namespace BLToolkit.Data.Linq
{
	public interface IDataContext : LinqToDB.IDataContext
	{
	}

	/// <summary>A data context on the connection string and mapping of DbManager. Its callers create it and never close
	/// it: it gives its connection back after each query.</summary>
	public class DataContext : DbManager, IDataContext
	{
		public DataContext()
		{
			((LinqToDB.IDataContext)this).CloseAfterUse = true;
		}
	}

	public static partial class Sql
	{
		[LinqToDB.Sql.Property("CURRENT_TIMESTAMP", ServerSideOnly = true, CanBeNull = false)]
		public static DateTime CurrentTimestamp
		{
			get { throw new InvalidOperationException("Sql.CurrentTimestamp runs on the server only."); }
		}
	}

	public static class DataContextExtensions
	{
		/// <summary>The value of an expression computed by the database (SELECT without a table).</summary>
		public static T Select<T>(this IDataContext dataContext, Expression<Func<T>> selector)
		{
			return LinqToDB.LinqExtensions.Select(dataContext, selector);
		}
	}
}
