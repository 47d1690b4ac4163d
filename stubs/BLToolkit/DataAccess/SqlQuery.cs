// Stand-in for BLToolkit (not served by any registry): SqlQuery, written from its callers.
using BLToolkit.Data;

namespace BLToolkit.DataAccess
{
	public class SqlQuery<T> where T : class
	{
		public virtual int Insert(DbManager db, T obj)
		{
			return db.Insert(obj);
		}
	}
}
