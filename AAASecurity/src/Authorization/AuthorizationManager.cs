/*
 * Keeps one static authorization context for the logged-in user. CreateInstance loads the object
 * keys the user is granted into a sorted list, and Authorize and Demand answer with a binary
 * search over that list. The static IsRoot flag short-circuits every check to true. Static helpers
 * read and write the permission table directly through a DbManager, and the write path first calls
 * the generated Impl member, then audits the change. Instance must be created before Authorize or
 * Demand can be reached through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using AAASecurity.Authorization.Aspects;
using AAASecurity.Properties;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using ALVITIA.Common.Caption;
using AAASecurity.Audit;
using AAASecurity.Authorization.Declarative;

namespace AAASecurity.Authorization
{
	public partial class AuthorizationManager
	{
		/// <summary>
		/// Abstract so that TypeAccessor can generate a concrete subclass; SetPermission below
		/// calls this member only for what its Demand and mapping attributes attach to the call.
		/// </summary>
		public abstract class AuthorizationManagerImpl
		{
			[Demand]
			[SecurityObjectMapping(typeof(AuthorizationManager), "SetPermission")]
			public abstract SecuritySubject SetPermission();
		}

        /// <summary>
        /// Флаг, контролирующий доступ полномочного администратора
        /// </summary>
        public static bool IsRoot = false;

		private static AuthorizationManagerImpl _impl;
		/// <summary>
		/// Built on first use and reused afterwards.
		/// </summary>
		private static AuthorizationManagerImpl Impl
		{
			get
			{
				if (_impl == null)
					_impl = TypeAccessor.CreateInstanceEx<AuthorizationManagerImpl>();
				return _impl;
			}
		}

		/// <summary>
		/// Only Grant and Deny are ever stored, as AccessCode true and false; Unspecified deletes
		/// the row.
		/// </summary>
		public enum Permission
		{
			[Caption("Запретить")]			Deny			= 0,
			[Caption("Разрешить")]			Grant			= 1,
			[Caption("Не задано")]			Unspecified		= 2
		}

		/// <summary>
		/// Kept sorted with the default string comparer so that Authorize can use BinarySearch; it
		/// holds granted keys only.
		/// </summary>
		private List<string> _objs;
		private static AuthorizationManager _instance;
		private static User _user;

		private AuthorizationManager(User user)
		{
			using (DbManager db = new DbManager())
			{
				// Only grants are loaded: the user's own, and the groups' ones on objects the user has
				// no permission of his own for, so the user's deny wins over a group's grant.
				var userPermissions = GetSubjectPermission(db, user).Select(op => op.Key).ToList();
				var inheritedPermissions = GetSubjectInhereditedPermission(db, user).Select(op => op.Key).ToList();
				var permissions = new List<string>(userPermissions.Count + inheritedPermissions.Count);
				permissions.AddRange(userPermissions);
				permissions.AddRange(inheritedPermissions);

				// The sort afterwards is required, because BinarySearch gives wrong answers on an
				// unsorted list; for example ["b","a","b"] becomes ["a","b"], and a search for "b"
				// finds index 1.
				_objs = permissions.Distinct().ToList();
			}

			_objs.Sort();
		}

		/// <summary>
		/// Deny rows are filtered out by the AccessCode test, so only the subject's own grants come
		/// back.
		/// </summary>
		private static List<SecurityObject> GetSubjectPermission(DbManager db, SecuritySubject user)
		{
			return db.Permission()
				.Join(db.SecurityObject(), p => p.ObjectID, s => s.Id, (p, s) => new {p, s})
				.Where(h => h.p.SubjectID == user.Id && h.p.AccessCode)
				.Select(h => h.s)
				.ToList();
		}

		/// <summary>
		/// IsRoot is tested before SecurityObject.GetInstance, so root access never depends on
		/// resolving the calling object.
		/// </summary>
		public bool Authorize()
		{
			if (IsRoot)
				return true;

			return Authorize(SecurityObject.GetInstance());
		}

		public bool Authorize(SecurityObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (IsRoot)
				return true;

			return _objs.BinarySearch(obj.Key) >= 0;
		}

		public void Demand()
		{
			Demand(SecurityObject.GetInstance());
		}

		public void Demand(SecurityObject obj)
		{
			if (!Authorize(obj))
				throw new SecurityException(string.Format(Resources.PermissionDenided, _user.Name, obj.Name));
		}

		public static List<SecurityObject> GetPermittedObjects(SecuritySubject subj, bool includeInheritedPermissions)
		{
			using (DbManager db = new DbManager())
			{
				return GetPermittedObjects(subj, includeInheritedPermissions, db);
			}
		}

		public static List<SecurityObject> GetPermittedObjects(SecuritySubject subj, bool includeInheritedPermissions,DbManager db)
		{
			List<SecurityObject> objects = new List<SecurityObject>();

			{
				objects.AddRange(GetSubjectPermission(db, subj));
				if (includeInheritedPermissions)
				{
					objects.AddRange(GetSubjectInhereditedPermission(db, subj));
					// Duplicates are removed only when inherited grants are merged, using
					// SecurityObject's own equality.
					objects = objects.Distinct().ToList();
				}
			}

			return objects;
		}

		public static IDictionary<string, bool> GetPermissions(SecuritySubject subj)
		{
			using (DbManager db = new DbManager())
			{
				return GetPermissions(subj, db);
			}
		}

		public static IDictionary<string, bool> GetPermissions(SecuritySubject subj, DbManager db)
		{
			var q = from p in db.Permission()
					join s in db.SecurityObject() on p.ObjectID equals s.Id
					where p.SubjectID == subj.Id
					select new { s.Key, p.AccessCode };

			var l = q.ToList();

			var res = new Dictionary<string, bool>();
			// Unlike GetPermittedObjects, this includes deny rows as false; the indexer lets a
			// repeated key keep its last value instead of throwing.
			l.ForEach(e => res[e.Key] = e.AccessCode);

			return res;
		}

		public static void SetPermission(SecuritySubject subj, SecurityObject obj, Permission permission)
		{
			using (DbManager db = new DbManager())
			{
				SetPermission(subj, obj, permission, db);
			}
		}

		[SecurityObject("Назначение прав", "Безопасность")]
		[EmbeddedPermission("Администратор", Permission.Grant)]
		public static void SetPermission(SecuritySubject subj, SecurityObject obj, Permission permission, DbManager db)
		{
			// Runs before auditing and writing, so if the attached aspect throws, nothing is
			// logged or changed.
			Impl.SetPermission();

			if (!IsRoot)
				Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
					Audit.Audit.Event.Importance.Normal, string.Format("Назначение прав: {0} - {1} - {2}",
						subj.Name, obj.Name, LocalizedEnumConverter.EnumToString(permission))));

			//если permission = Permission.Unspecified, очищаем привилегии пользователя
			if (permission == Permission.Unspecified)
			{
				db.Permission().Where(_ => _.SubjectID == subj.Id && _.ObjectID == obj.Id).Delete();
				return;
			}
			//если привилегия пользователя определена ранее, редактируем её
			if (db.Permission().Where(_ => _.SubjectID == subj.Id && _.ObjectID == obj.Id).Count() == 1)
				db.Permission()
					.Where(_ => _.SubjectID == subj.Id && _.ObjectID == obj.Id)
					.Set(_ => _.AccessCode, permission == Permission.Grant)
					.Update();
			//в противном случае, добавляем новую запись в базу данных о привилегии пользователя
			else
				db.Permission().Insert(() => new AAASecurity.Authorization.Permission
				{
					SubjectID = subj.Id,
					ObjectID = obj.Id,
					AccessCode = permission == Permission.Grant
				});
		}

		public static AuthorizationManager Instance
		{
			get
			{
				if (_instance == null)
					throw new SecurityException(Properties.Resources.SecurityContextIsNotLoaded);
				return _instance;
			}
		}

		public static bool IsAuthorized { get { return _instance != null; } }

		public static AuthorizationManager CreateInstance(User user)
		{
			// Each new context drops root mode.
			IsRoot = false;
			_instance = new AuthorizationManager(user);
			_user = (User)user.Clone();

			return _instance;
		}

		public static void ClearInstance()
		{
			_instance = null;
			_user = null;
		}

		/// <summary>
		/// Hands out a clone each time; after ClearInstance, _user is null and this throws
		/// NullReferenceException.
		/// </summary>
		public User User { get { return (User)_user.Clone(); } }
	}
}
