/*
 * Brings the security database in line with the attributes declared in an assembly.
 * LoadConfiguration puts AuthorizationManager into root mode and applies schema changes. It then
 * registers, in fixed order, assembly-level subjects, security objects from member attributes,
 * permissions from member attributes and user-to-group relations, and it leaves root mode even on
 * failure. The order matters: permissions look up both subjects and objects in the database, and
 * relations need subjects. Each step opens its own DbManager and passes it down to the manager
 * classes.
 */
namespace AAASecurity.Configuration
{
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using AAASecurity.Audit;
    using AAASecurity.Authorization;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;
    using Properties;

    public static class SecExtract
    {
        private static void ExtractSecObjects()
        {
            ExtractSecObjects( Assembly.GetCallingAssembly() );
        }

        private static void ExtractSecObjects( Assembly asm )
        {
            using( var db = new DbManager() )
            {
                foreach( var acceptType in asm.GetTypes() )
                {
                    ParseMembers( acceptType.GetMembers( BindingFlags ), db );
                }
            }
        }

        /// <summary>
        /// Takes every member the type itself declares, static or instance, public or not;
        /// inherited members are skipped, so each attribute is handled once, on its declaring type.
        /// </summary>
        internal static BindingFlags BindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static void ParseMembers( MemberInfo[] mis, DbManager db )
        {
            foreach( var mi in mis )
            {
                foreach( SecurityObjectAttribute attr in mi.GetCustomAttributes( typeof( SecurityObjectAttribute ), false ) )
                {
                    // The key is built from the declaring type and the member name, so the same
                    // member maps to the same row on every load.
                    string key = SecurityObject.GetKey( mi.DeclaringType, mi.Name );

                    Object2DB( db, key, LocalizationHelper.GetLocalizedSOName(mi.DeclaringType, attr, key ), LocalizationHelper.GetLocalizedSOGroup(mi.DeclaringType, attr, key ) );
                }
            }
        }

        private static void Object2DB( DbManager db,
                                       string key,
                                       string name,
                                       string group )
        {
            // A member whose localized name is empty is not registered at all.
            if( name.Length == 0 )
                return;

            try
            {
                // Add returns an existing row untouched, so the Rename that follows applies a
                // changed name or group from the attribute; the same Rename runs when a duplicate
                // name is reported.
                SecurityObject so = SecObjectManager.Add( key, name, group, db );

                if( so.Name != name || so.Group != group )
                    SecObjectManager.Rename( key, name, group, db );
            }
            catch( DuplicateNameException )
            {
                SecObjectManager.Rename( key, name, group, db );
            }
        }

        private static void ExtractSecSubjects()
        {
            ExtractSecSubjects( Assembly.GetCallingAssembly() );
        }

        private static void ExtractSecSubjects( Assembly asm )
        {
            using( var db = new DbManager() )
            {
                // Subjects come from attributes on the assembly itself, not on its members.
                foreach( EmbeddedSubjectAttribute attr in asm.GetCustomAttributes( typeof( EmbeddedSubjectAttribute ), false ) )
                {
                    // A DuplicateNameException from either call is swallowed, so existing subjects
                    // are left as they are and repeated loads succeed.
                    try
                    {
                        string name = LocalizationHelper.GetLogin( asm, attr );
                        if( attr.IsGroup )
                            SecSubjectManager.AddGroup( name, true, db );
                        else
                            SecSubjectManager.AddUser( name, true, db );
                    }
                    catch( DuplicateNameException )
                    {
                    }
                }
            }
        }

        private static void ExtractPermissions()
        {
            ExtractPermissions( Assembly.GetCallingAssembly() );
        }

        private static void ExtractPermissions( Assembly asm )
        {
            using( var db = new DbManager() )
            {
                // Read once, after ExtractSecSubjects has run, and keyed by login, so subject
                // names from attributes can be mapped and looked up.
                Dictionary<string, SecuritySubject> subjects = SecSubjectManager.GetSubjectsDict( db );

                foreach( var acceptType in asm.GetTypes() )
                {
                    ParseMembersPermission( acceptType.GetMembers( BindingFlags ), subjects, db );
                }
            }
        }

        private static void ParseMembersPermission( MemberInfo[] mis,
                                                    Dictionary<string, SecuritySubject> subjects, DbManager db )
        {
            foreach( var mi in mis )
            {
                try
                {
                    foreach( EmbeddedPermissionAttribute attr in mi.GetCustomAttributes( typeof( EmbeddedPermissionAttribute ), false ) )
                    {
                        // A member that carries a permission must also resolve to a security
                        // object; otherwise loading stops with a SecExtractException naming the
                        // type and the member.
                        SecurityObject so = SecurityObject.GetInstance( mi );
                        if( so == null )
                        {
                            throw new SecExtractException( string.Format( Resources.SecExtractObjectIsNoProrectedFormat, mi.DeclaringType.FullName, mi.Name ) );
                        }

                        // Reloaded by key so the permission refers to the row that
                        // ExtractSecObjects stored.
                        so = SecObjectManager.GetByKey( so.Key, db );

                        AuthorizationManager.SetPermission( subjects[ LocalizationHelper.GetMappedLogin(attr.SubjectName) ],
                                                            so,
                                                            attr.Permission, db );
                    }
                }
                catch( KeyNotFoundException e )
                {
                    // A subject name missing from the dictionary surfaces as SecExtractException
                    // instead of KeyNotFoundException.
                    throw new SecExtractException( Resources.UserOrGroupIsNotPresent, e );
                }
            }
        }

        private static void ExtractRelations( Assembly asm )
        {
            using( var db = new DbManager() )
            {
                try
                {
                    Dictionary<string, SecuritySubject> subjects = SecSubjectManager.GetSubjectsDict( db );

                    foreach( EmbeddedRelationAttribute attr in asm.GetCustomAttributes( typeof( EmbeddedRelationAttribute ), false ) )
                    {
                        var userName = LocalizationHelper.GetMappedLogin(attr.User);
                        var userGroupName = LocalizationHelper.GetMappedLogin(attr.Group);

                        User user = subjects[ userName ] as User;
                        SecuritySubject group = subjects[ userGroupName ];

                        // The user side must be a User and the group side must not be; a group
                        // given as the user fails the as-cast and yields null.
                        if( user == null || group is User )
                            throw new SecExtractException( Resources.IllegalRelationUserToGroup);

                        SecSubjectManager.AddUserToGroup( user, group );
                    }
                }
                catch( KeyNotFoundException e )
                {
                    throw new SecExtractException( Resources.UserOrGroupIsNotPresent, e );
                }
            }
        }

		/// <summary>
		/// Обновляет базу данных, автоматически вносит в нее информацию о загружаемой конфигурации.
		/// </summary>
		public static void LoadConfiguration( Assembly asm )
        {
            try
            {
                // Root mode is on for the whole load and is switched off in finally, so an
                // exception from any step still leaves it off.
                AuthorizationManager.IsRoot = true;
				UpdateDatabase();
                ExtractSecSubjects( asm );
                ExtractSecObjects( asm );
                ExtractPermissions( asm );
                ExtractRelations( asm );
            }
            finally
            {
                AuthorizationManager.IsRoot = false;
            }
        }

        /// <summary>
        /// Обновить структуру БД
        /// </summary>
        private static void UpdateDatabase()
        {
            using (DbManager dbManager = new DbManager())
            {
                dbManager.ApplyDbChanges();
            }
        }

        /// <summary>
        /// Обновляет базу данных, автоматически вносит в нее информацию о загружаемой и собственной конфигурации.
        /// </summary>
        public static void LoadConfiguration()
        {
            // This library's own configuration is loaded first, so its rows are written before the
            // calling assembly's attributes are processed.
            LoadSelfConfiguration();
            LoadConfiguration( Assembly.GetCallingAssembly() );
        }

        public static void LoadSelfConfiguration()
        {
            LoadConfiguration( Assembly.GetExecutingAssembly() );
        }
    }
}
