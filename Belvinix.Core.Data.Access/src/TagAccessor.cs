/*
 * Tag accessor whose SelectAll and SelectByKey results are cached, with Insert, Update and Delete
 * clearing that cache. Inserts go through an AutoIncrQuery subclass that leaves out the Id column.
 * UploadTags swaps committed tag references for instances from SelectAll.
 */
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Common;
using BLToolkit.Aspects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Common.Misc.DataAccess.Base;
using System.Collections.Generic;
using BLToolkit.Mapping;
using System.Linq;


using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;

namespace Belvinix.Core.Data.Access
{
	public abstract class TagAccessor : StockDataAccess<Tag, TagAccessor>
	{
		/// <summary>
		/// One static query instance is shared by every insert.
		/// </summary>
		private static readonly HackAutoInc _insQuery = new HackAutoInc();

		private class HackAutoInc : AutoIncrQuery<Tag>
		{
			#region GetFieldList
			protected override MemberMapper[] GetFieldList(ObjectMapper om)
			{
				// The member named "Id" (exact, case-sensitive match) is dropped from the insert
				// field list so the database supplies it.
				MemberMapper[] arr = base.GetFieldList(om);
				List<MemberMapper> lst = new List<MemberMapper>();
				for (int i = 0; i < arr.Length; i++)
					if (arr[i].MemberName != "Id") lst.Add(arr[i]);
				return lst.ToArray();
			}
			#endregion
		}

		#region Insert / Update / Delete
		/// <summary>
		/// Clearing the cache on every write keeps the cached SelectAll and SelectByKey from
		/// returning stale tags.
		/// </summary>
		[ClearCache]
		public override int Insert([NotNull]DbManager db, [NotNull]Tag newObj)
		{
			int retID = _insQuery.Insert(db, newObj);
			newObj.AcceptChanges();
			return retID;
		}

		[ClearCache]
		public override int Update(DbManager db, Tag obj)
		{
			return base.Update(db, obj);
		}

		[ClearCache]
		public override int Delete(DbManager db, Tag obj)
		{
			return base.Delete(db, obj);
		}

		#endregion

		[Cache]
		public override List<Tag> SelectAll(DbManager db)
		{
			return base.SelectAll(db);
		}

		[Cache]
		public override Tag SelectByKey(DbManager db, int id)
		{
			return base.SelectByKey(db, id);
		}

		public int UploadTags(List<IAccountTag> bookingTagList)
		{
			return this.Exec(UploadTags, bookingTagList);
		}
		
		public int UploadTags(DbManager db, List<IAccountTag> bookingTagList)
		{
			// ToDictionary throws on duplicate Ids, and tags[...] throws if a committed tag's Id
			// is missing. Uncommitted tags are left unchanged. The return value is the count of
			// all loaded tags, not the number replaced.
			Dictionary<int, Tag> tags = SelectAll(db).ToDictionary(a => a.Id);
			foreach (IAccountTag item in bookingTagList)
			{
				if (item.Tag.IsCommitted)
				{
					item.Tag = tags[item.Tag.Id];
				}
			}
			return tags.Count;
		}
	}
}
