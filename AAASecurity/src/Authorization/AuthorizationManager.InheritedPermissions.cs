using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;

namespace AAASecurity.Authorization
{
	public partial class AuthorizationManager
	{
		/// <summary>
		/// Объекты, разрешенные группам, в которые входит субъект, кроме тех, право на которые задано
		/// самому субъекту: его запрет сильнее разрешения группы.
		/// </summary>
		private static List<SecurityObject> GetSubjectInhereditedPermission(DbManager db, SecuritySubject user)
		{
			var own = db.Permission().Where(p => p.SubjectID == user.Id);
			return db.Permission()
				.Join(db.User2Group, p => p.SubjectID, ug => ug.GroupId, (p, ug) => new {p, ug})
				.Join(db.SecurityObject(), h => h.p.ObjectID, s => s.Id, (h, s) => new {h.p, h.ug, s})
				.Where(h => h.ug.UserId == user.Id && h.p.AccessCode && !own.Any(p => p.ObjectID == h.p.ObjectID))
				.Select(h => h.s)
				.ToList();
		}
	}
}
