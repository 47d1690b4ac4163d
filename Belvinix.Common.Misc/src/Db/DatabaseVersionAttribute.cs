namespace Belvinix.Common.Misc.Db
{
    using System;
    using System.Reflection;

    using BLToolkit.Data;
    using BLToolkit.DataAccess;

    /// <summary>
    /// Version of database structure
    /// </summary>
    public class DatabaseVersionAttribute : Attribute
    {
        #region Constructor

        /// <summary>
        /// Ctor
        /// </summary>
        public DatabaseVersionAttribute(int expectedVersion)
        {
            this.ExpectedVersion = expectedVersion;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ожидаемая версия БД
        /// </summary>
        public int ExpectedVersion { get; private set; }

        #endregion

        #region ValidationMethods

        /// <summary>
        /// Метод возвращает ожидаемую версию БД, содержащуюся в заданной сборке
        /// </summary>
        /// <param name="assembly">Сборка, содержащая ожидаемую версию</param>
        /// <returns>Ожидаемая версия БД</returns>
        public static int GetExpectedVersion(Assembly assembly)
        {
            // Only the first attribute is read. A missing attribute gives 0, which ValidateVersion
            // treats as a wrong assembly.
            object[] attributes = assembly.GetCustomAttributes(typeof(DatabaseVersionAttribute), false);

            if (attributes == null || attributes.Length == 0)
                return 0;

            var dbAttribute = attributes[0] as DatabaseVersionAttribute;

            if (dbAttribute == null)
                return 0;
            
            return dbAttribute.ExpectedVersion;
        }

        /// <summary>
        /// Метод возвращает ожидаемую версию БД в сборке, которая вызвала данный метод
        /// </summary>
        /// <returns>Ожидаемая версию БД</returns>
        public static int GetExpectedVersion()
        {
            // GetCallingAssembly is the assembly of the direct caller, so calling through a
            // wrapper in another assembly reads the wrapper's attribute instead.
            return GetExpectedVersion(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Метод возвращает текущую реальную версию БД
        /// </summary>
        /// <returns>Текущая версия БД</returns>
        public static int GetCurrentDatabaseVersion()
        {
            // Uses a DbManager with the default configuration and disposes it after the call.
            using (var db = new DbManager())
            {
                return GetCurrentDatabaseVersion(db);
            }
        }

        /// <summary>
        /// Метод возвращает текущую реальную версию БД
        /// </summary>
        /// <returns>Текущая версия БД</returns>
        public static int GetCurrentDatabaseVersion(DbManager db)
        {
            // Version comes from the "structureVersion" stored procedure through the generated
            // accessor.
            var dataAccess = DataAccessor.CreateInstance<VersionAccessor>(db);

            return dataAccess.GetVersion();
        }

        /// <summary>
        /// Метод проверяет, подходит ли версия базы для использования с данной сборкой
        /// </summary>
        /// <param name="assembly">Проверяемый объект</param>
        /// <returns>Результат проверки</returns>
        public static bool ValidateVersion(Assembly assembly, out string message)
        {
            using (var db = new DbManager())
            {
                return ValidateVersion(assembly, db, out message);
            }
        }

        /// <summary>
        /// Метод проверяет, подходит ли версия базы для использования с данной сборкой
        /// </summary>
        /// <param name="assembly">Проверяемый объект</param>
        /// <param name="db">Менеджер базы данных</param>
        /// <param name="message">Возвращаемое сообщение с результатами проверки</param>
        /// <returns>Результат проверки</returns>
        public static bool ValidateVersion(Assembly assembly, DbManager db, out string message)
        {
            // вычисляем ожидаемую версию БД для текущей версии сборки бизнес-логики.
            int expectedVersion = GetExpectedVersion(assembly);

            // Zero means no version is declared, so the check fails without touching the database.
            if (expectedVersion == 0)
            {
                message = string.Format(CommonResources.DatabaseVersionAttribute_ValidateVersion_WrongAssembly, assembly.FullName);
                return false;
            }

            try
            {
                int databaseVersion = GetCurrentDatabaseVersion(db);

                // A database reporting 0 is treated as having no version, not as a match.
                if (databaseVersion == 0)
                {
                    message = CommonResources.DatabaseVersionAttribute_ValidateVersion_ZeroeDatabaseVersion;
                    return false;
                }

                if (databaseVersion != expectedVersion)
                {
                    message = string.Format(
                        CommonResources.DatabaseVersionAttribute_ValidateVersion_DifferentExpectedAndDatabaseVersions,
                        expectedVersion,
                        databaseVersion);

                    return false;
                }
            }
            catch (Exception ex)
            {
                message = CommonResources.DatabaseVersionAttribute_ValidateVersion_ErrorGettingDatabaseVersion + ex.Message;
                return false;
            }

            message = CommonResources.DatabaseVersionAttribute_ValidateVersion_Valid;
            return true;
        }

        #endregion
    }

    public abstract class VersionAccessor : DataAccessor
    {
        #region Methods

        /// <summary>
        /// Вывести версию БД
        /// </summary>
        [SprocName("structureVersion")]
        public abstract int GetVersion();

        /// <summary>
        /// Очистить данные БД
        /// </summary>
        /// <param name="from">Дата, с которой необходимо очистить</param>
        /// <param name="to">До какой даты необходимо очистить</param>
        [SprocName("sp_ClearDatabase")]
        public abstract int ClearDatabase(DateTime from, DateTime to);

        #endregion
    }
}
