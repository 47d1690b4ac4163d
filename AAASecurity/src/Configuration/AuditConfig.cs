/*
 * Keeps the global audit settings, the saved event types and importances, in the auditcfg table,
 * which is used as a single row. Getters read the first row. Setters first call the Demand-marked
 * GlobalSavedTypes on a generated AuditConfigImpl, then update every row, inserting a row when the
 * table is empty.
 */
namespace AAASecurity.Configuration
{
    using System.Linq;
    using Audit;
    using Authorization;
    using BLToolkit.Data;
    using BLToolkit.Data.Linq;
    using BLToolkit.DataAccess;
    using BLToolkit.Reflection;

    [TableNameAttribute("auditcfg")]
    public class AuditConfig
    {
        /// <summary>
        /// Created on first access by TypeAccessor.CreateInstanceEx, which builds a concrete type
        /// for the abstract AuditConfigImpl, and reused afterwards.
        /// </summary>
        private static AuditConfigImpl _impl;

        private static AuditConfigImpl Impl
        {
            get
            {
                if(_impl == null)
                    _impl = TypeAccessor.CreateInstanceEx<AuditConfigImpl>();

                return _impl;
            }
        }

        /// <summary>
        /// A newly inserted row gets this initial value of 3 when only GlobalSavedImportances is
        /// set on an empty table.
        /// </summary>
        public int SavedEventTypes = 3;
		public int SavedEventImportances;

        public abstract class AuditConfigImpl
        {
            [SecurityObjectMapping(typeof(AuditConfig), "GlobalSavedTypes")]
            [Authorization.Aspects.Demand]
            public abstract SecuritySubject GlobalSavedTypes();
        }
        
        [AAASecurity.Authorization.SecurityObject("Глобальная настройка аудита", "Безопасность")]
        [AAASecurity.Authorization.EmbeddedPermission("Аудитор", AAASecurity.Authorization.AuthorizationManager.Permission.Grant)]
        public static Audit.Event.Type GlobalSavedTypes
        {
            get
            {
                using (DbManager db = new DbManager())
                {
                    // FirstOrDefault gives 0 when the table has no rows, so the getter then
                    // returns the enum value for 0.
                    return (Audit.Event.Type)(from _ in db.GetTable<AuditConfig>() select _.SavedEventTypes).FirstOrDefault();    
                }
            }
            [SecurityObjectMapping(typeof(AuditConfig), "GlobalSavedTypes")]
            set
            {
                // Called only for the Demand aspect attached to it, before the connection opens,
                // so anything it throws stops the write.
                Impl.GlobalSavedTypes();
                using (DbManager db = new DbManager())
                {
                    int rowsAffected = (from _ in db.GetTable<AuditConfig>()
                                       select _).Set(_ => _.SavedEventTypes, () => (int)value).Update();
                    // Update touches all rows, so zero affected means the table is empty. Example:
                    // setting types to 5 on an empty table inserts a row with SavedEventTypes 5
                    // and SavedEventImportances 0.
                    if (rowsAffected == 0)
                    {
                        AuditConfig obj = new AuditConfig() { SavedEventTypes = (int)value };
                        db.Insert(obj);
                    }
                }
            }
        }

        [AAASecurity.Authorization.EmbeddedPermission("Аудитор", AAASecurity.Authorization.AuthorizationManager.Permission.Grant)]
        [SecurityObjectMapping(typeof(AuditConfig), "GlobalSavedTypes")]
        public static Audit.Event.Importance GlobalSavedImportances
        {
            get
            {
                using (DbManager db = new DbManager())
                {
                    return (Audit.Event.Importance) (from _ in db.GetTable<AuditConfig>() select _.SavedEventImportances).FirstOrDefault();
                }
            }
            [SecurityObjectMapping(typeof(AuditConfig), "GlobalSavedTypes")]
            set
            {
                // Goes through the same GlobalSavedTypes check as the types setter rather than a
                // separate one.
                Impl.GlobalSavedTypes();
                using (DbManager db = new DbManager())
                {
                    int rowsAffected = (from _ in db.GetTable<AuditConfig>()
                                       select _).Set(_ => _.SavedEventImportances, () => (int)value).Update();
                    if (rowsAffected == 0)
                    {
                        AuditConfig obj = new AuditConfig() { SavedEventImportances = (int)value };
                        db.Insert(obj);
                    }
                }
            }
        }
    }
}
