/*
 * Data access for per-user extension records. SelectAll attaches the matching security User
 * objects to the records it returns.
 */
using System.Collections.Generic;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.EditableObjects;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using AAASecurity;
using Belvinix.Core.Data.Model.Users;

namespace Belvinix.Core.Data.Access
{
	public abstract class UserExtensionAccessor : StockDataAccess<UserExtension, UserExtensionAccessor>
	{
		public override int Insert(DbManager db, UserExtension newObj)
		{
			// Inserts through the query object, then accepts changes so the inserted object has no
			// pending edits.
			int result = base.Query.Insert(db, newObj);
			newObj.AcceptChanges();
			return result;
		}

		public override List<UserExtension> SelectAll(DbManager db)
		{
			var list = base.SelectAll(db);

			return MapWithUsers(db, list);
		}

		private static List<UserExtension> MapWithUsers(DbManager db, List<UserExtension> ext)
		{
			// Loads the users and links them to the extensions through the relations defined in
			// the mapping schema.
			var users = SecSubjectManager.GetUsers(db);

			RelationsHelper.MapResultSets
				(
					db.MappingSchema, 
					typeof(UserExtension), ext,
					typeof(User), users
				);
			return ext;
		}
	}
}
