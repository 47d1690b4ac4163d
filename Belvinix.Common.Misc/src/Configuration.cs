/*
 * Keeps two lazily loaded, cached settings objects per pair of configuration types: a global one
 * stored as XML in the single-column GlobalConfig database table, and a local one stored as an XML
 * file at LocalConfigName. Global and Local load their object on first read under a double-checked
 * lock, fall back to a default instance when nothing is stored, run IValidateConfigData
 * validation, and only then cache it. The Save methods serialize the cached object back and mark
 * it unchanged; the Reset methods only clear the cache so the next read reloads; the ToDefaults
 * methods also delete the stored data. Derived classes such as Configuration and
 * ConfigurationBase<L> have no statics of their own, so they share the cache of their generic
 * base.
 */
using System;
using System.Linq;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using System.IO;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using System.Xml;
using System.Xml.Serialization;
using ALVITIA.Common;
using System.Configuration;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Fixes the global part to GlobalConfiguration, leaving only the local type to choose.
    /// </summary>
    public class ConfigurationBase<L> : Configuration<GlobalConfiguration, L> where L : ConfigurationInstance
    {
    }

    /// <summary>
    /// Конфигурация без локальной части
    /// </summary>
    public class Configuration<G> : Configuration<G, EmptyConfig> where G : ConfigurationInstance
    {
    }

    /// <summary>
    /// Глобальная конфигурация без локальной части
    /// </summary>
    public class Configuration : Configuration<GlobalConfiguration>
    {
    }

    /// <summary>
    /// Представляет одну, возможно, локальную глобальную конфигурацию
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true)]
    public abstract class ConfigurationInstance : EditableObject
    {
        /// <summary>
        /// Просто статический конструктор для предварительного создания мета-данных класса
        /// </summary>
        static ConfigurationInstance()
        {
            TypeAccessor<Belvinix.Common.Misc.Rs232Configuration>.CreateInstanceEx();
        }

        /// <summary>
        /// Защищенный конструктор
        /// </summary>
        protected ConfigurationInstance()
        { }
    }

    /// <summary>
    /// Описывает конфигурации приложения
    /// </summary>
    /// <typeparam name="G">Глобальная конфигурация</typeparam>
    /// <typeparam name="L">Локальная конфигурация</typeparam>
    /// <remarks>
    /// Локальная конфигурация хранится в xml-файле, имя которого задается через LocalConfigName.
    /// Глобальная конфигурация хранится в xml-в таблице GlobalConfig.
    /// </remarks>
    public class Configuration<G, L>
        where G : ConfigurationInstance
        where L : ConfigurationInstance
    {
        #region Инициализация

        /// <summary>
        /// Static fields exist once per closed generic type, so each G/L combination has its own
        /// cache and file name.
        /// </summary>
        static G _globalConfig;
        static L _localConfig;
        static string _localConfigName;

        /// <summary>
        /// Separate locks let the local file and the global table be loaded or saved independently.
        /// </summary>
        static object _globalSync = new object();
        static object _localSync = new object();
        
        #region GlobalConfig

        /// <summary>
        /// Сбрасывает кэш настроек
        /// </summary>
        public static void Reset()
        {
            ResetLocal();
            ResetGlobal();
        }

        /// <summary>
        /// Сбрасывает кэш настроек
        /// </summary>
        public static void ResetLocal()
        {
            lock (_localSync)
            {
                _localConfig = null;
            }
        }

        /// <summary>
        /// Сбрасывает кэш настроек
        /// </summary>
        public static void ResetGlobal()
        {
            lock (_globalSync)
            {
                _globalConfig = null;
            }
        }

        /// <summary>
        /// Сбрасывает кэш + ставит дефолтные настройки в таблицу
        /// </summary>
        public static void HardResetGlobal()
        {
            // ResetGlobal takes the same lock again, which is allowed because Monitor locks are
            // re-entrant. After the rows are deleted the next Global read finds no row and returns
            // a default instance.
            lock (_globalSync)
            {
                ResetGlobal();
                DataAccessor<GlobalConfig, GlobalConfigAccessor>.CreateInstance().ToDefaults();
            }
        }

        /// <summary>
        /// One mapped column holding the serialized global configuration XML.
        /// </summary>
        public abstract class GlobalConfig
        {
            [MapIgnore(false)]
            public abstract string Config { get; set; }
        }

        public abstract class GlobalConfigAccessor : DataAccessor<GlobalConfig, GlobalConfigAccessor>
        {
            [SqlQuery(
            @"IF NOT EXISTS (SELECT name FROM sysobjects WHERE name = 'GlobalConfig') 
				BEGIN
					CREATE TABLE [GlobalConfig]
					(
						[Config] [XML] NOT NULL
					)
				END")]
            public abstract void CreateMsSqlTable();

            /// <summary>
            /// Загружает последнюю версию конфигурации
            /// </summary>
            public GlobalConfig Select()
            {
                using (var db = new DbManager())
                {
                    // The table is only created automatically for these two provider names; with
                    // any other provider it must already exist.
                    if (db.DataProvider.Name == "Sql" || db.DataProvider.Name == "MsSql2008")
                    {
                        CreateMsSqlTable();
                    }

                    // The table has no key or ordering column; Update keeps it at one row, so
                    // FirstOrDefault normally returns that row, or null when the table is empty.
                    return (from r in db.GetTable<GlobalConfig>()
                            select r).FirstOrDefault();
                }
            }

            /// <summary>
            /// Обновляет таблицу конфигурации из пришедшей конфигурации
            /// </summary>
            /// <param name="config">Конфигурация, которой должна быть заменена текущая</param>
            public int Update(GlobalConfig config)
            {
                using (var db = new DbManager())
                {
                    if (db.DataProvider.Name == "Sql" || db.DataProvider.Name == "MsSql2008")
                    {
                        CreateMsSqlTable();
                    }

                    // All rows are removed before the insert, so the table holds only the newest
                    // configuration.
                    db.GetTable<GlobalConfig>().Delete();

                    return db.Insert(config);
                }
            }

            /// <summary>
            /// Отменяет все изменения и сбрасывает настройки приложения к изначальным
            /// </summary>
            public void ToDefaults()
            {
                using (var db = new DbManager())
                {
                    if (db.DataProvider.Name == "Sql" || db.DataProvider.Name == "MsSql2008")
                    {
                        CreateMsSqlTable();
                    }

                    db.GetTable<GlobalConfig>().Delete();
                }
            }
        }

        #endregion

        /// <summary>
        /// Throws ArgumentException for a null or empty fileName; otherwise the name is joined onto
        /// the directory returned by OSHelper.GetAppDataPath.
        /// </summary>
        public static string ComposeFileName(string appPath, string appDataPath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName");
            }

            return Path.Combine(OSHelper.GetAppDataPath(appPath, appDataPath), fileName);
        }

        public static void SetConfigName(string appPath, string appDataPath, string fileName)
        {
            LocalConfigName = ComposeFileName(appPath, appDataPath, fileName);
        }


        /// <summary>
        /// Обязательно для форвардеров!!! Если они не знают DataPath и AppPath!
        /// </summary>
        public static void ForceConfigName(string configName)
        {
            // Sets the path as given, with no directory composition, exactly like the
            // LocalConfigName setter.
            _localConfigName = configName;
        }

        /// <summary>
        /// Changing the name does not clear an already cached Local; the new file is read only
        /// after ResetLocal.
        /// </summary>
        public static string LocalConfigName { get { return _localConfigName; } set { _localConfigName = value; } }

        #endregion

        /// <summary>
        /// The outer null check avoids taking the lock once the cache is filled; the inner check
        /// stops a second thread from loading again after the first one finished. If loading
        /// throws, the field stays null.
        /// </summary>
        public static G Global
        {
            get
            {
                if (_globalConfig == null)
                {
                    lock (_globalSync)
                    {
                        if (_globalConfig == null)
                        {
                            LoadGlobalGonfig();
                        }
                    }
                }

                return _globalConfig;
            }
        }

        public static L Local
        {
            get
            {
                if (_localConfig == null)
                {
                    // Runs outside the lock whenever the cache is empty, including after
                    // ResetLocal, so it may run on several threads at once; existing destination
                    // files are never overwritten.
                    TryCopyConfigs();
                    lock (_localSync)
                    {
                        if (_localConfig == null)
                        {
                            LoadLocalConfig();
                        }
                    }
                }

                return _localConfig;
            }
        }

        /// <summary>
        /// Copies every file from one folder under the common application data directory into a
        /// sibling folder, creating the target folder if needed. It returns early when the source
        /// folder is absent, and any exception is swallowed so loading the local configuration
        /// never fails because of this step.
        /// </summary>
        private static void TryCopyConfigs()
        {
            try
            {
                string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string corporationData = Path.Combine(programData, "Контосо");
                string neworkData = Path.Combine(corporationData, "Ски Барс 2");
                string belvinix2Data = Path.Combine(corporationData, "Барс");
                if(!Directory.Exists(neworkData))
                    return;
                if(!Directory.Exists(belvinix2Data))
                    Directory.CreateDirectory(belvinix2Data);
                foreach (var fileName in Directory.GetFiles(neworkData, "*.*").Select(Path.GetFileName))
                {
                    var dest = Path.Combine(belvinix2Data, fileName);
                    if(!File.Exists(dest))
                        File.Copy(Path.Combine(neworkData, fileName), dest);
                }
            }
            catch 
            {
            }
        }

        #region LocalConfig

        /// <summary>
        /// Starts from a default instance, so a missing file (or a null LocalConfigName, for which
        /// File.Exists returns false) yields defaults instead of an error. The file is opened
        /// before the try block, so an exception from opening it reaches the caller without the
        /// ConfigurationException wrapper.
        /// </summary>
        private static void LoadLocalConfig()
        {
            var localConfig = TypeAccessor<L>.CreateInstance();

            if (File.Exists(LocalConfigName))
            {
                using (var stream = new FileStream(LocalConfigName, FileMode.Open))
                {
                    try
                    {
                        var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor<L>.Type);
                        var cfg = (L)serializer.Deserialize(stream);

                        if (cfg != null)
                        {
                            localConfig = cfg;
                            // Marks the freshly deserialized object as unchanged so it does not
                            // count as dirty immediately after loading.
                            localConfig.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both parse errors and I/O errors are wrapped with the file name; the
                        // cache stays empty.
                        throw new ConfigurationException(string.Format(CommonResources.Configuration_LoadLocalConfig_GeneralError, LocalConfigName, ex.Message), ex);
                    }
                }
            }

            // Validation runs before caching, so a validation exception leaves the cache empty and
            // the next read loads again.
            ValidateConfigData(localConfig);
            _localConfig = localConfig;
        }

        #endregion

        #region GlobalConfig

        /// <summary>
        /// Загружает последний вариант конфигурации приложения из таблицы GlobalConfig
        /// </summary>
        private static void LoadGlobalGonfig()
        {
            // Cached only after loading succeeds, so if loading fails the exception propagates
            // and later reads retry.
            var globalConfig = TypeAccessor<G>.CreateInstance();

            try
            {
                var cnf = DataAccessor<GlobalConfig, GlobalConfigAccessor>.CreateInstance().Select();

                if (cnf != null)
                {
                    // Десериализуем конфигурацию
                    var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor<G>.Type);
                    // The stored XML string is read through an XmlReader over a StringReader, not
                    // over a file.
                    XmlReader reader = XmlReader.Create(new StringReader(cnf.Config));
                    var cfg = (G)serializer.Deserialize(reader);

                    if (cfg != null)
                    {
                        globalConfig = cfg;
                        globalConfig.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is the resource text followed directly by the inner exception's
                // message.
                throw new ConfigurationException(CommonResources.Configuration_LoadGlobalGonfig_GeneralError + ex.Message, ex);
            }

            ValidateConfigData(globalConfig);
            _globalConfig = globalConfig;
        }

        #endregion

        /// <summary>
        /// Only configurations implementing IValidateConfigData are checked; others pass unchanged.
        /// With acceptChanges true (the default) the object is marked unchanged after Validate
        /// returns.
        /// </summary>
        private static void ValidateConfigData(ConfigurationInstance config, bool acceptChanges = true)
        {
            var validateable = config as IValidateConfigData;
            if (null != validateable)
            {
                validateable.Validate();
                if (acceptChanges) config.AcceptChanges();
            }
        }

        /// <summary>
        /// Reading Global or Local loads the configuration if it is not cached, so validating can
        /// also trigger a database query or file read.
        /// </summary>
        public static void ValidateConfig(bool acceptChanges = false)
        {
            ValidateGlobal(acceptChanges);
            ValidateLocal(acceptChanges);
        }

        public static void ValidateLocal(bool acceptChanges = false)
        {
            ValidateConfigData(Local);
        }

        public static void ValidateGlobal(bool acceptChanges = false)
        {
            ValidateConfigData(Global);
        }

        #region SaveConfig

        public static void Save()
        {
            SaveLocal();
            SaveGlobal();
        }

        public static void SaveGlobal()
        {
            // Reading Global first loads the configuration if it is not cached, so saving an
            // unloaded configuration writes back what was stored (or defaults).
            var configGlobal = Global;

            lock (_globalSync)
            {
                using (var ms = new MemoryStream())
                {
                    var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor<G>.Type);

                    var config = TypeAccessor<GlobalConfig>.CreateInstance();

                    serializer.Serialize(ms, configGlobal);

                    ms.Position = 0;

                    ms.Position = 0;
                    // The XmlSerializer output in the memory stream is read back as text so it can
                    // be stored in the XML column.
                    config.Config = new StreamReader(ms).ReadToEnd();

                    DataAccessor<GlobalConfig, GlobalConfigAccessor>.CreateInstance().Update(config);
                    // AcceptChanges runs only after the database update returns, so if the update
                    // throws the object stays dirty.
                    Global.AcceptChanges();
                }
            }
        }

        public static void SaveLocal()
        {
            // Reading Local loads the configuration first if needed; a null LocalConfigName makes
            // the FileStream constructor throw ArgumentNullException.
            SaveConfigToFile(typeof(L), Local, LocalConfigName);
        }

        public static void SaveConfigToFile(Type type, ConfigurationInstance config, string localConfigName)
        {
            var cfg = config;

            lock (_localSync)
            {
                // FileMode.Create creates the file or truncates an existing one, so the previous
                // contents are fully replaced.
                using (var file = new FileStream(localConfigName, FileMode.Create))
                {
                    var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor.GetAccessor(type).Type);

                    serializer.Serialize(file, cfg);
                }

                // The object is marked unchanged only after the file has been written and closed
                // without an exception.
                config.AcceptChanges();
            }
        }

        #endregion

        #region ToDefaultCondig

        public static void ToDefaults()
        {
            ToDefaultsLocal();
            ToDefaultsGlobal();
        }

        /// <summary>
        /// Deleting the file means the next Local read falls back to a default instance.
        /// </summary>
        public static void ToDefaultsLocal()
        {
            lock (_localSync)
            {
                if (File.Exists(LocalConfigName))
                {
                    File.Delete(LocalConfigName);
                }
                ResetLocal();
            }
        }

        /// <summary>
        /// Отменяет все изменения и сбрасывает настройки приложения к изначальным
        /// </summary>
        public static void ToDefaultsGlobal()
        {
            // The stored rows are deleted before the cache is cleared, so the next Global read
            // cannot pick up the old row.
            lock (_globalSync)
            {
                DataAccessor<GlobalConfig, GlobalConfigAccessor>.CreateInstance().ToDefaults();
                ResetGlobal();
            }
        }

        #endregion
    }
}
