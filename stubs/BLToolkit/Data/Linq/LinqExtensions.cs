// Stand-in for BLToolkit (not served by any registry): the LINQ update/delete/insert extensions the callers use,
// handed to linq2db's.
using System;
using System.Linq;
using System.Linq.Expressions;

using LinqToDB;
using LinqToDB.Linq;

namespace BLToolkit.Data.Linq
{
	public static class LinqExtensions
	{
		public static IUpdatable<T> Set<T, TV>(this IQueryable<T> source, Expression<Func<T, TV>> extract, TV value)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, value);
		}

		public static IUpdatable<T> Set<T, TV>(this IQueryable<T> source, Expression<Func<T, TV>> extract, Expression<Func<TV>> update)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, update);
		}

		public static IUpdatable<T> Set<T, TV>(this IQueryable<T> source, Expression<Func<T, TV>> extract, Expression<Func<T, TV>> update)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, update);
		}

		public static IUpdatable<T> Set<T, TV>(this IUpdatable<T> source, Expression<Func<T, TV>> extract, Expression<Func<T, TV>> update)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, update);
		}

		public static IUpdatable<T> Set<T, TV>(this IUpdatable<T> source, Expression<Func<T, TV>> extract, TV value)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, value);
		}

		public static IUpdatable<T> Set<T, TV>(this IUpdatable<T> source, Expression<Func<T, TV>> extract, Expression<Func<TV>> update)
		{
			return LinqToDB.LinqExtensions.Set(source, extract, update);
		}

		public static int Update<T>(this IUpdatable<T> source)
		{
			return LinqToDB.LinqExtensions.Update(source);
		}

		public static int Delete<T>(this IQueryable<T> source)
		{
			return LinqToDB.LinqExtensions.Delete(source);
		}

		public static int Delete<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate)
		{
			return LinqToDB.LinqExtensions.Delete(source, predicate);
		}

		public static int Insert<T>(this ITable<T> target, Expression<Func<T>> setter) where T : notnull
		{
			return LinqToDB.LinqExtensions.Insert(target, setter);
		}
	}
}
