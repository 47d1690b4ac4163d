/*
 * Static API that creates, renames, blocks, deletes and lists users and groups kept together in
 * one SecSubject table, and maintains their memberships in User2Group. Nearly every public
 * operation has two overloads: one opens its own DbManager and disposes it, and the other runs on
 * a caller-supplied DbManager so several steps can share one connection. Operations that change
 * data first call Impl.AddSecuritySubject, whose Demand aspect ties them to the security object
 * declared on the private AddSecuritySubject method. The lookups make no such call. Audit events
 * are written only when the current session is not root.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using AAASecurity.Audit;
using AAASecurity.Authorization;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using AAASecurity.Properties;

namespace AAASecurity
{
    /// <summary>
    /// Provides API for managing subjects access control.
    /// </summary>
    public class SecSubjectManager
    {
        /// <summary>
        /// Generated implementation of SecSubjectManagerImpl, created on first use of Impl and
        /// reused afterwards.
        /// </summary>
        private static SecSubjectManagerImpl _impl;

        /// <summary>
        /// Private constructor, so the class is used only through its static members.
        /// </summary>
        private SecSubjectManager()
        {
        }

        private static SecSubjectManagerImpl Impl
        {
            // SecSubjectManagerImpl is abstract, so TypeAccessor.CreateInstanceEx builds a
            // concrete subclass; the ?? assignment creates it once and caches it in _impl.
            get { return _impl ?? (_impl = TypeAccessor.CreateInstanceEx<SecSubjectManagerImpl>()); }
        }

        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        [SecurityObjectAttribute("Управление пользователями и группами", "Безопасность")]
        [EmbeddedPermission("Администратор", AuthorizationManager.Permission.Grant)]
        private static SecuritySubject AddSecuritySubject(string name, bool isEmbedded, bool isGroup, DbManager db)
        {
            // The result is discarded; the call runs first so the demand on the mapped security
            // object is made before the name is validated or any row is written.
            Impl.AddSecuritySubject();

            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(Resources.IncorrectName);
            // Users and groups are searched together, so a new group cannot reuse a user's name
            // and a new user cannot reuse a group's name.
            CheckNameUnique(name, db);

            // Root sessions skip the audit entry; the event text says whether a group or a user is
            // being created.
            if (! AuthorizationManager.IsRoot)
                Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                           Audit.Audit.Event.Importance.Normal,
                                                           String.Format(Resources.CreatingGroupUserFormat, isGroup ? Resources.Group : Resources.User, name)));

            SecuritySubject subject = new SecuritySubject { Name = name, IsEmbedded = isEmbedded, IsGroup = isGroup };
            // InsertWithIdentity returns the generated key as an object, which is converted to int
            // and stored back so the returned subject carries its database Id.
            object id = db.InsertWithIdentity(subject);
            subject.Id = db.MappingSchema.ConvertToInt32(id);
            // Groups are returned as a plain SecuritySubject; users are copied into a User
            // instance, which AddUser relies on when it casts the result.
            if (isGroup)
                return subject;
            return db.MappingSchema.MapObjectToObject<User>(subject);
        }

        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        private static void CheckNameUnique(string name, DbManager db)
        {
            // Any existing subject with this name, user or group, makes the check fail with
            // DuplicateNameException.
            if (GetSecSubjectByName(name, db) != null)
                throw new DuplicateNameException(String.Format(Resources.UserOrGroupAlreadyExistsFormat, name));
        }

        #region Rename
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static void Rename(SecuritySubject s, string name, bool blocked)
        {
            // Convenience overload: the DbManager is disposed when the rename returns or throws.
            using (DbManager db = new DbManager())
            {
                Rename(db, s, name, blocked);
            }
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static void Rename(DbManager db, SecuritySubject s, string name, bool blocked)
        {
            // The demand is made before the name is validated or compared.
            Impl.AddSecuritySubject();
            
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(Resources.IncorrectName);
            // eqName ignores case, but the early return below compares exactly. A case-only change
            // such as "Admin" to "admin" therefore still updates the row, yet it skips the
            // uniqueness check, which could otherwise match the subject being renamed.
            bool eqName = s.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
            // Nothing is written when both the exact name and the blocked flag are unchanged.
            if (s.Name == name && blocked == s.Blocked)
                return; // Старое и новое имена равны

            if (! eqName)
                CheckNameUnique(name, db);

            // Up to two audit events are written: one for a rename that changes more than letter
            // case, and one for blocking or unblocking. A case-only rename is not audited as a
            // rename.
            if (! AuthorizationManager.IsRoot)
            {
                if (!eqName)
                    Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                               Audit.Audit.Event.Importance.Normal,
                                                               String.Format(Resources.SecSubjectManager_Rename, s is User ? Resources.User : Resources.Group, s.Name, name)));
                if (blocked && ! s.Blocked)
                    Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                               Audit.Audit.Event.Importance.Normal,
                                                               String.Format(Resources.SecSubjectManager_Rename_BlockUser, name)));
                if (! blocked && s.Blocked)
                    Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                               Audit.Audit.Event.Importance.Normal,
                                                               String.Format(Resources.SecSubjectManager_Rename_UnblockUser, name)));
            }

            // One UPDATE keyed by Id sets both Name and Blocked, even when only one of them
            // differs.
            db.SecSubject.Where(_ => _.Id == s.Id).Set(_ => _.Name, name).Set(_ => _.Blocked, blocked).Update();

            // The in-memory subject changes only after the database update returns, so a failed
            // update leaves s as it was.
            s.Name = name;
            s.Blocked = blocked;
        }
        #endregion

        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <returns>Либо группа, либо пользователь, иначе <see langword="null" />, если группы или пользователя с таким именем еще нет.</returns>
        public static SecuritySubject GetSecSubjectByName(string name)
        {
            using (DbManager db = new DbManager())
            {
                return GetSecSubjectByName(name, db);
            }
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <returns>Либо группа, либо пользователь, иначе <see langword="null" />, если группы или пользователя с таким именем еще нет.</returns>
        public static SecuritySubject GetSecSubjectByName(string name, DbManager db)
        {
            // FirstOrDefault yields null when no user or group row has this name.
            return
                db.SecSubject.Where(_ => _.Name == name)
                    .FirstOrDefault();
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static User GetUserByName(string name)
        {
            using (DbManager db = new DbManager())
            {
                return GetUserByName(name, db);
            }
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static User GetUserByName(string name, DbManager db)
        {
            // A row already materialized as User is returned as is. A non-group row that arrived
            // as a plain SecuritySubject is copied into a new User. A group name or an unknown
            // name gives null.
            SecuritySubject subj = GetSecSubjectByName(name, db);
            User rv = subj as User;
            if (rv == null && subj != null && !subj.IsGroup)
                rv = db.MappingSchema.MapObjectToObject<User>(subj);
            return rv;
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static User AddUser(string name, bool isEmbedded)
        {
            using (DbManager db = new DbManager())
            {
                return AddUser(name, isEmbedded, db);
            }
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static User AddUser(string name, bool isEmbedded, DbManager db)
        {
            // The cast holds because AddSecuritySubject maps non-group subjects to User before
            // returning.
            return (User)AddSecuritySubject(name, isEmbedded, false, db);
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static SecuritySubject AddGroup(string name, bool isEmbedded)
        {
            using (DbManager db = new DbManager())
            {
                return AddGroup(name, isEmbedded, db);
            }
        }
        /// <exception cref="ArgumentException"><c>name</c> is null or empty.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <exception cref="DuplicateNameException">Группа или пользователь с таким именем уже существует.</exception>
        public static SecuritySubject AddGroup(string name, bool isEmbedded, DbManager db)
        {
            // Groups come back as plain SecuritySubject instances, not User.
            return AddSecuritySubject(name, isEmbedded, true, db);
        }

        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void Delete(SecuritySubject subject)
        {
            using (DbManager db = new DbManager())
            {
                Delete(subject, db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void Delete(SecuritySubject subject, DbManager db)
        {
            Impl.AddSecuritySubject();

            if (! AuthorizationManager.IsRoot)
                Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                           Audit.Audit.Event.Importance.Normal,
                                                           String.Format(Resources.DeletingUserGroupAuditFormat, subject is User ? Resources.User : Resources.Group, subject.Name)));

            // Membership rows go first, both where the subject is the group and where it is the
            // member, so no User2Group row keeps the deleted Id.
            db.User2Group.Where(_ => _.GroupId == subject.Id || _.UserId == subject.Id).Delete();
            // The subject row is deleted last, after its memberships.
            db.SecSubject.Where(_ => _.Id == subject.Id).Delete();
        }

        #region Add/Remove User to/from Group
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void AddUserToGroup(User user, SecuritySubject group)
        {
            using (DbManager db = new DbManager())
            {
                AddUserToGroup(user, group, db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void AddUserToGroup(User user, SecuritySubject group, DbManager db)
        {
            Impl.AddSecuritySubject();

            // An existing membership makes the call a no-op with no audit event and no second row,
            // so this method never adds a duplicate user-group pair.
            if (db.User2Group.Where(_ => _.UserId == user.Id && _.GroupId == group.Id).Count() > 0)
                return; // Этот пользователь уже состоит в этой группе
            if (! AuthorizationManager.IsRoot)
                Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                           Audit.Audit.Event.Importance.Normal,
                                                           String.Format(Resources.SettingGroupToUserAuditFormat, user.Name, group.Name)));
            db.User2Group.Insert(() => new User2Group { GroupId = group.Id, UserId = user.Id });
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void RemoveUserFromGroup(User user, SecuritySubject group)
        {
            using (DbManager db = new DbManager())
            {
                RemoveUserFromGroup(user, group, db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void RemoveUserFromGroup(User user, SecuritySubject group, DbManager db)
        {
            Impl.AddSecuritySubject();

            // Delete returns the number of rows removed. The audit event is written only when that
            // number is positive, so removing a user who was not in the group leaves no audit
            // entry.
            int rows = db.User2Group.Where(_ => _.UserId == user.Id && _.GroupId == group.Id).Delete();
            if (! AuthorizationManager.IsRoot && rows > 0)
                Audit.Audit.AddEvent(new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                                                           Audit.Audit.Event.Importance.Normal,
                                                           String.Format(Resources.RemovingUserFromGroupAuditFormat, user.Name, group.Name)));
        }
        #endregion

        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<SecuritySubject> GetGroups()
        {
            using (DbManager db = new DbManager())
            {
                return GetGroups(db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<SecuritySubject> GetGroups(DbManager db)
        {
            // Only rows flagged IsGroup are returned; the list is empty when no groups exist.
            return db.SecSubject.Where(_ => _.IsGroup).ToList();
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<SecuritySubject> GetUserGroups(User user)
        {
            using (DbManager db = new DbManager())
            {
                return GetUserGroups(user, db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<SecuritySubject> GetUserGroups(User user, DbManager db)
        {
            // Inner join through User2Group: each group the user belongs to appears once per
            // matching membership row.
            return (from g in db.SecSubject
                    join u in db.User2Group on g.Id equals u.GroupId
                    where u.UserId == user.Id
                    select g).ToList();
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<User> GetUsers()
        {
            using (DbManager db = new DbManager())
            {
                return GetUsers(db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<User> GetUsers(DbManager db)
        {
            // Rows with IsGroup false are treated as users.
            List<User> usersList = (from _ in db.SecSubject where !_.IsGroup select _ as User).ToList();
            return usersList;
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<User> GetGroupUsers(SecuritySubject group)
        {
            using (DbManager db = new DbManager())
            {
                return GetGroupUsers(group, db);
            }
        }
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static List<User> GetGroupUsers(SecuritySubject gr, DbManager db)
        {
            // Mirror of GetUserGroups: returns the subjects whose Id appears as UserId in the
            // group's membership rows.
            return (from u in db.SecSubject
                    join g in db.User2Group on u.Id equals g.UserId
                    where g.GroupId == gr.Id
                    select u as User).ToList();
        }

        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static Dictionary<string, SecuritySubject> GetSubjectsDict(DbManager db)
        {
            // Keys compare with NameComparer, so "Admin" and " admin " address the same entry.
            Dictionary<string, SecuritySubject> dict = new Dictionary<string, SecuritySubject>(new NameComparer());
            List<SecuritySubject> groupsList = db.SecSubject.ToList();
            // Every subject, user or group, is added under its Name property.
            db.MappingSchema.MapListToDictionary(groupsList, dict, "Name");
            return dict;
        }

        /// <summary>
        /// Abstract hook whose single member is implemented by the subclass generated in Impl. Its
        /// attributes attach the Demand aspect and map it to the security object named
        /// AddSecuritySubject on SecSubjectManager.
        /// </summary>
        public abstract class SecSubjectManagerImpl
        {
            [SecurityObjectMapping(typeof(SecSubjectManager), "AddSecuritySubject")]
            [Authorization.Aspects.Demand]
            public abstract SecuritySubject AddSecuritySubject();
        }

        /// <summary>
        /// Name equality that ignores surrounding whitespace and letter case; a null name throws
        /// from Trim.
        /// </summary>
        private class NameComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                // Example: "Bob " trims to "Bob", which equals "bob" when case is ignored.
                return x.Trim().Equals(y.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                // Trims and upper-cases before hashing so that names equal under Equals share a
                // hash code.
                return obj.Trim().ToUpperInvariant().GetHashCode();
            }
        }
    }
}
