/*
 * Reports and upgrades the version of a PostgreSQL database and purges old records in it, as a
 * provider exported through MEF. The current version is read from the database through
 * VersionAccessor, and the expected version comes from DatabaseVersionAttribute on this assembly.
 * HasNewVersions, IsKnownVersion and CanClean compare these two numbers. GetChangeScript and
 * GetInitialCreateScript look up script text in embedded resources by names that the static
 * helpers build. Every database call opens its own connection from ConnectionString, so that
 * property must be set first.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common.Misc.Db;
using DK.DbMaintenance.Contracts;
using Belvinix.Core.Data.Access.Properties;

namespace Belvinix.Core.Data.Access.DbMaintenance
{
    [Export(typeof(IDbMaintenanceProvider))]
    public class SkiDbMaintenance : IDbMaintenanceProvider
    {
        #region Поля

        /// <summary>
        /// Готовый шаблон для получения названия одного из файиов изменения схемы.
        /// </summary>
        private const string ChangeScriptPattern = "from_v{0}_to_v{1}";

        /// <summary>
        /// Looks up script text by resource name; ResourceManager.GetString returns null when no
        /// resource has that name.
        /// </summary>
        private static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager(typeof(DbScripts));

        #endregion

        #region Properties

        /// <summary>
        /// Версия базы данных
        /// </summary>
        public string CurrentDbVersion
        {
            get
            {
                // Any exception here yields null, so IsValidDatabase and CanClean treat an
                // unreachable or unreadable database as having no version.
                try
                {
                    using (var connection = GetConnection())
                    {
                        var accessor = DataAccessor.CreateInstance<VersionAccessor>(new DbManager(connection));
                        int version = accessor.GetVersion();
                        return version.ToString();
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
        public string ExpectedDbVersion
        {
            get {
                return ExpectedVersion().ToString();
            }
        }

        private static int ExpectedVersion()
        {
            return DatabaseVersionAttribute.GetExpectedVersion(typeof(SkiDbMaintenance).Assembly);
        }

        public string ConnectionString { get; set; }

        #endregion

        public IDbConnection GetConnection()
        {
            return new Npgsql.NpgsqlConnection(ConnectionString);
        }

        public void Clean(DateTime @from, DateTime to)
        {
            using (var connection = GetConnection())
            {
                var manager = new DbManager(connection);
                // A CommandTimeout of 0 lets deletion commands run with no time limit. Only the
                // upper bound "to" is passed on to the delete helper.
                manager.InitCommand += (s, a) => a.Command.CommandTimeout = 0;
                SkiDbMaintenanceHelper.DoDataDelete(manager, to, (s, i, arg3, arg4) => { });
            }
        }


        /// <summary>
        /// Возвращает скрипт изменения схемы   с текущей версии на следующую
        /// </summary>
        /// <returns>Если такого изменения нет, то возвращается NULL</returns>
        public string GetChangeScript(string fromVersion, out string newVersion)
        {

            int version;
            if (!Int32.TryParse(fromVersion, out version))
            {
                throw new ArgumentException(
                    string.Format(PresentationResourcies.SkiDbMaintenance_GetChangeScript_WrongFromVersion, fromVersion)
                    );
            }
            // The next version is always the parsed version plus one. For example, "7" gives "8"
            // and the resource from_v007_to_v008, while "0" gives "1" and create_v001. Negative
            // input throws in GetChangeScriptFileNameByVersion.
            newVersion = (version + 1).ToString();
            return ResourceManager.GetString(version == 0
                                                 ? GetCreateScriptFileNameByVersion()
                                                 : GetChangeScriptFileNameByVersion(version));
        }

        public string GetInitialCreateScript(out string newVersion)
        {
            // Starts from version 1, which is the same result that GetChangeScript("0") gives.
            newVersion = "1";
            return ResourceManager.GetString(GetCreateScriptFileNameByVersion());
        }

        public string ProviderName
        {
            get { return PresentationResourcies.SkiDbMaintenance_ProviderName; }
        }

        public string NewDatabaseName
        {
            get{return "SkiBelvinix2";}
        }

        public bool CanClean(out string message)
        {
            // The message is set whatever the result is.
            message = PresentationResourcies.SkiDbMaintenance_CanClean;
            string version = CurrentDbVersion;
            // Cleaning is allowed only when a version is readable and is at least 50. For example,
            // "49" gives false and "50" gives true.
            return !String.IsNullOrEmpty(version) && !(Int32.Parse(version) < 50);
        }

        public bool HasNewVersions(string fromVersion)
        {
            int version;
            if (!Int32.TryParse(fromVersion, out version))
            {
                throw new ArgumentException(
                    string.Format(PresentationResourcies.SkiDbMaintenance_GetChangeScript_WrongFromVersion, fromVersion)
                    );
            }

            // The comparison is strict: with an expected version of 60, "59" gives true and "60"
            // gives false.
            return ExpectedVersion() > version;

        }

        public bool IsValidDatabase { get { return !String.IsNullOrEmpty(CurrentDbVersion); } }

        public bool IsKnownVersion(string version)
        {
            int v;
            if (!Int32.TryParse(version, out v))
            {
                throw new ArgumentException(
                    string.Format(PresentationResourcies.SkiDbMaintenance_GetChangeScript_WrongFromVersion, version)
                    );
            }
            // Versions up to the expected one, inclusive, are known. A database newer than this
            // assembly gives false.
            return ExpectedVersion() >= v;
        }

        /// <summary>
        /// Возвращает название файла скрипта от начальной версии
        /// </summary>
        /// <returns></returns>
        public static string GetCreateScriptFileNameByVersion()
        {
            return "create_v001";
        }

        /// <summary>
        /// Возвращает название файла получения изменения с версии "version" на следующую
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetChangeScriptFileNameByVersion(int version)
        {
            // Values below 1 are rejected. Version 0 reaches the create script through
            // GetChangeScript instead.
            if (version < 1) throw new ArgumentException("Version must be > 1");
            int fromVersion = version;
            int toVersion = version + 1;
            // Numbers are padded to three digits: 9 becomes "009", and 10 becomes "010". Values of
            // 1000 or more keep all their digits.
            string fromVersionString = fromVersion.ToString().PadLeft(3, '0');
            string toVersionString = toVersion.ToString().PadLeft(3, '0');

            return String.Format(ChangeScriptPattern, fromVersionString, toVersionString).ToLower();
        }

    }
}
