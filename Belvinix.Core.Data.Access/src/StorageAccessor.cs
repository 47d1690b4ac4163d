/*
 * Stores and reads values by string key in a table of StorageBase<O> rows through BLToolkit. Each
 * operation has an overload that takes a DbManager and one that goes through Exec. Reading a
 * missing key inserts its default, and Update inserts when no row has the key, so SetValue acts as
 * an upsert. The static helpers wrap any value type GT in a StorageBase<GT> and use a
 * StorageAccessor built for that type.
 */
using System;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Misc;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Дополнительная обертка для работы с хранилищем данных
	/// </summary>
	public class StorageAccessor<T, O> : DataAccessor where T : StorageBase<O>
	{
		private readonly SqlQuery<T> _query = new SqlQuery<T>();

		public static StorageAccessor<T, O> CreateInstance()
		{
			return CreateInstance<StorageAccessor<T, O>>();
		}

		public static StorageAccessor<T, O> CreateInstance(BLToolkit.Data.DbManager db)
		{
			return CreateInstance<StorageAccessor<T, O>>(db);
		}

		public T SelectByKey(string key, T def = default(T))
		{
			return this.Exec(SelectByKey, key, def);
		}

		/// <summary>
		/// When no row matches, the given default gets the key and is inserted, so a read can write
		/// a row. If def is null, a new instance is used instead. The def object itself is changed
		/// and returned.
		/// </summary>
		public T SelectByKey(BLToolkit.Data.DbManager db, string key, T def = default(T))
		{
			T result;
			result = (
				from _ in db.GetTable<T>()
				where _.Key == key
				select _).FirstOrDefault();
			if (result == null)
			{
				result = (def == null ? TypeAccessor.CreateInstanceEx<T>() : def);
				result.Key = key;
				Insert(db, result);
			}
			return result;
		}

		public int Insert(BLToolkit.Data.DbManager db, T obj)
		{
			int result = _query.Insert(db, obj);
			// Clears the object's change tracking so later edits count from the stored state.
			obj.AcceptChanges();
			return result;
		}

		public int Insert(T obj)
		{
			return this.Exec(Insert, obj);
		}

		public int Update(BLToolkit.Data.DbManager db, T obj)
		{
			int result;
			// Only the key column is read. A null or empty result means there is no row, so the
			// object is inserted instead of updated.
			result = string.IsNullOrEmpty((
				from _ in db.GetTable<T>()
				where _.Key == obj.Key
				select _).Select(_ => _.Key).FirstOrDefault()) ? Insert(db, obj) : _query.Update(db, obj);
			obj.AcceptChanges();
			return result;
		}

		public int Update(T obj)
		{
			return this.Exec(Update, obj);
		}

		public int Delete(BLToolkit.Data.DbManager db, string key)
		{
			return (
				from _ in db.GetTable<T>()
				where _.Key == key
				select _).Delete();
		}

		public int Delete(string key)
		{
			return this.Exec(Delete, key);
		}

		public bool KeyExists(BLToolkit.Data.DbManager db, string key)
		{
			return (
				from _ in db.GetTable<T>()
				where _.Key == key
				select _).Count() > 0;
		}

		public bool KeyExists(string key)
		{
			return this.Exec(KeyExists, key);
		}

		public static bool IsKeyExists(string key)
		{
			return CreateInstance().KeyExists(key);
		}

		public static string GetString(string key, string def = null)
		{
			return GetString((BLToolkit.Data.DbManager)null, key, def);
		}

		public static string GetString(BLToolkit.Data.DbManager db, string key, string def = null)
		{
			// A null default becomes an empty string, so a missing key stores and returns "".
			return GetValue(db, (key), def ?? string.Empty);
		}

		public static int SetString(string key, string value)
		{
			// Null characters are stripped from both ends before storing. A null value throws
			// here.
			return SetValue(key, value.Trim('\0'));
		}

		public static GT GetValue<GT>(string key, GT def = default(GT))
		{
			return GetValue((BLToolkit.Data.DbManager)null, key, def);
		}

		public static GT GetValue<GT>(BLToolkit.Data.DbManager db, string key, GT def = default(GT))
		{
			StorageBase<GT> storageBase = EditableObject<StorageBase<GT>>.CreateInstance();
			// The default is wrapped so SelectByKey can insert it under the key when the key is
			// missing. For example, GetValue("k", 5) on an empty table stores and returns 5.
			storageBase.Object = ((def == null) ? TypeAccessor<GT>.CreateInstanceEx() : def);
			return StorageAccessor<StorageBase<GT>, GT>.CreateInstance(db).SelectByKey(key, storageBase).Object;
		}

		public static int SetValue<GT>(string key, GT value)
		{
			StorageBase<GT> storageBase = EditableObject<StorageBase<GT>>.CreateInstance();
			storageBase.Object = value;
			storageBase.Key = key;
			return StorageAccessor<StorageBase<GT>, GT>.CreateInstance().Update(storageBase);
		}
	}
}
