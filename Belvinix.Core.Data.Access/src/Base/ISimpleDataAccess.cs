/*
 * Untyped counterpart of the typed data access contract: selects, updates, inserts and deletes
 * plain objects by int key, plus a lookup list, each with and without a DbManager.
 */
using System.Collections;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
	public interface ISimpleDataAccess
	{
		object SimpleSelectByKey(int id);
		object SimpleSelectByKey(DbManager db, int id);

		IList SimpleSelectAll();
		IList SimpleSelectAll(DbManager db);

		int SimpleUpdate(object obj);
		int SimpleUpdate(DbManager db, object obj);

		int SimpleInsert(object newObj);
		int SimpleInsert(DbManager db, object newObj);

		int SimpleDelete(object obj);
		int SimpleDelete(DbManager db, object obj);

        IList SelectLookup(DbManager db);
        IList SelectLookup();
	}
}
