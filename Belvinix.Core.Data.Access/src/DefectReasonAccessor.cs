/*
 * Reads and writes defect reasons, with SelectByKey results kept by the BLToolkit Cache aspect.
 * Insert, Update and Delete carry ClearCache, so after any write, later key lookups, including the
 * per-defect reason lookups, fetch fresh data.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.StrictTickets;
using BLToolkit.Aspects;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
	public abstract class DefectReasonAccessor : DataAccess<DefectReason, DefectReasonAccessor>
	{
		[Cache]
		public override DefectReason SelectByKey(DbManager db, int id)
		{
			return base.SelectByKey(db, id);
		}

		#region Update & ClearCache

		[ClearCache]
		public override int Insert(DbManager db, DefectReason newObj)
		{
			int result = new AutoIncrQuery<DefectReason>().Insert(db, newObj);
			// Marks the inserted reason as unchanged once the row is stored.
			newObj.AcceptChanges();
			return result;
		}

		[ClearCache]
		public override int Update(DbManager db, DefectReason obj)
		{
			int result = base.Update(db, obj);
			obj.AcceptChanges(); //сбрасываем изменения 
			return result;
		}

		[ClearCache]
		public override int Delete(DbManager db, DefectReason obj)
		{
			return base.Delete(db, obj);
		}

		#endregion
	}
}
