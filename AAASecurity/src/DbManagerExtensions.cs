/*
 * Maps the security tables onto a DbManager: subjects and user-group links as extension
 * properties, and permissions, security objects and audit events as extension methods. Each one
 * returns db.GetTable for its entity, and ApplyDbChanges has an empty body.
 */
using BLToolkit.Data;
using LinqToDB;

namespace AAASecurity
{
    /// <summary>
    /// Таблицы системы безопасности.
    /// </summary>
    internal static class DbManagerExtensions
    {
        /// <summary>
        /// Members of this extension block are called as properties, as in db.User2Group in the
        /// inherited-permission query, while the methods below need parentheses.
        /// </summary>
        extension(DbManager db)
        {
            public ITable<SecuritySubject> SecSubject
            {
                get { return db.GetTable<SecuritySubject>(); }
            }

            public ITable<User2Group> User2Group
            {
                get { return db.GetTable<User2Group>(); }
            }
        }

        public static ITable<Authorization.Permission> Permission(this DbManager db)
        {
            return db.GetTable<Authorization.Permission>();
        }

        public static ITable<Authorization.SecurityObject> SecurityObject(this DbManager db)
        {
            return db.GetTable<Authorization.SecurityObject>();
        }

        public static ITable<Audit.Audit.Event> Event(this DbManager db)
        {
            return db.GetTable<Audit.Audit.Event>();
        }

        /// <summary>
        /// Обновить структуру БД. Таблицы безопасности создает скрипт создания базы (DbScripts create_v001),
        /// изменений к нему пока нет.
        /// </summary>
        public static void ApplyDbChanges(this DbManager db)
        {
        }
    }
}
