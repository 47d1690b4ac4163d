/*
 * Stores geography records, inserting through an AutoIncrQuery variant that leaves the Id member
 * out of the insert columns, and clears change tracking after inserts and updates.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Misc;
using BLToolkit.Data;
using System.Collections.Generic;

namespace Belvinix.Core.Data.Access
{
	public abstract class GeographyAccessor : DataAccess<Geography, GeographyAccessor>
	{
		/// <summary>
		/// A single query instance is reused for every insert.
		/// </summary>
		private static readonly HackAutoInc _insQuery = new HackAutoInc(); 
		
		public override int Insert(DbManager db, Geography newObj)
		{
			int result = _insQuery.Insert(db, newObj);
			newObj.AcceptChanges();
			return result;
		}

		public override int Update(DbManager db, Geography obj)
		{
			int result = base.Update(db, obj);
			obj.AcceptChanges(); //сбрасываем изменения 
			return result;
		}

		class HackAutoInc : AutoIncrQuery<Geography>
		{
			protected override BLToolkit.Mapping.MemberMapper[] GetFieldList(BLToolkit.Mapping.ObjectMapper om)
			{
				var arr = base.GetFieldList(om);
				var res = new List<BLToolkit.Mapping.MemberMapper>();
				for (int i = 0; i < arr.Length; i++)
				{
					// Matches the exact member name; only members named Id are dropped, and the
					// others keep their order.
					if(arr[i].MemberName != "Id")
						res.Add(arr[i]);
				}
				return res.ToArray();
			}
		}
	}
}
