// Stand-in for BLToolkit (not served by any registry): SqlQuery, written from its callers.
using System.Collections.Generic;
using System.Linq;

using BLToolkit.Data;

namespace BLToolkit.DataAccess
{
	public class SqlQuery<T> : SqlQuery
	{
		public SqlQuery()
		{
		}

		public SqlQuery(DbManager dbManager) : base(dbManager)
		{
		}

		public virtual int Insert(DbManager db, T obj)
		{
			return base.Insert(db, obj);
		}

		public virtual int Insert(T obj)
		{
			return Run(db => Insert(db, obj));
		}

		public virtual int Insert(DbManager db, IEnumerable<T> list)
		{
			return list.Sum(o => Insert(db, o));
		}

		public virtual T SelectByKey(DbManager db, params object[] keys)
		{
			return (T)base.SelectByKey(db, typeof(T), keys);
		}

		public virtual T SelectByKey(params object[] keys)
		{
			return Run(db => SelectByKey(db, keys));
		}

		public virtual List<T> SelectAll(DbManager db)
		{
			return base.SelectAll(db, typeof(T)).Cast<T>().ToList();
		}

		public virtual List<T> SelectAll()
		{
			return Run(db => SelectAll(db));
		}

		public virtual int Update(DbManager db, T obj)
		{
			return base.Update(db, obj);
		}

		public virtual int Update(T obj)
		{
			return Run(db => Update(db, obj));
		}

		public virtual int Delete(DbManager db, T obj)
		{
			return base.Delete(db, obj);
		}

		public virtual int Delete(T obj)
		{
			return Run(db => Delete(db, obj));
		}
	}
}
