/*
 * Inserts objects whose Id comes from a shared counter table instead of the target table's own
 * identity. GetGlobalId inserts a GlobalId row on its own connection and in its own transaction,
 * and returns that row's identity. Insert gives the object that Id before the base insert and puts
 * the previous Id back if the insert throws a DataException.
 */
using System;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access.QueryObjects
{
	[Log]
	[Counter]
	public class GlobalIdQuery : SqlQuery
	{
		public GlobalIdQuery()
		{
		}

		public GlobalIdQuery(DbManager dbManager)
			: base(dbManager)
		{
		}

		public GlobalIdQuery(DbManager db, bool dispose)
			: base(db, dispose)
		{
		}

		public override int Insert(DbManager db, object obj)
		{
			if (db == null)
				throw new ArgumentNullException("db");
			if (obj == null)
				throw new ArgumentNullException("obj");

			var type = obj.GetType();

			var setId = obj as ISetId;
			if (setId == null)
				throw new ArgumentException(string.Format("Object '{0}' is not ISetId", obj), "obj");

			// The counter row is committed before the insert runs, so a failed insert still uses
			// up a number.
			var oldId = setId.Id;
			try
			{
				setId.Id = GetGlobalId();
				return base.Insert(db, obj);
			}
			catch (DataException)
			{
				setId.Id = oldId;
				throw;
			}
		}

		public static int GetGlobalId()
		{
			// A separate DbManager from the caller's, so the counter row commits independently of
			// any transaction open on db.
			using (var db = new DbManager())
			{
				try
				{
					db.BeginTransaction();

					var result = db.GetTable<GlobalId>().InsertWithIdentity(() => new GlobalId { StockType = 0 });

					db.CommitTransaction();

					return db.MappingSchema.ConvertToInt32(result);
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// A row of the counter table. Only the identity Id is used; StockType is always inserted
		/// as 0.
		/// </summary>
		public class GlobalId
		{
			[BLToolkit.DataAccess.PrimaryKey, BLToolkit.DataAccess.Identity]
			public int Id;

			public int StockType;
		}
	}
}
