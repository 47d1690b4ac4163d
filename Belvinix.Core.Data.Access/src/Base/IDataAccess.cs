/*
 * Typed CRUD contract for an entity T keyed by an int; each operation also has an overload taking
 * a DbManager, so several calls can share one manager.
 */
using System.Collections.Generic;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    public interface IDataAccess<T>
    {
        T SelectByKey(int id);
        T SelectByKey(DbManager db, int id);
        List<T> SelectAll();
        List<T> SelectAll(DbManager db);
        int Update(T obj);
        int Update(DbManager db, T obj);
        int Insert(T newObj);
        int Insert(DbManager db, T newObj);
        int Delete(T obj);
        int Delete(DbManager db, T obj);
    }
}
