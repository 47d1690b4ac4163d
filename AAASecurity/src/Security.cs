using System;
using System.Data.Common;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using AAASecurity.Audit;
using AAASecurity.Authentification;
using AAASecurity.Authorization;
using AAASecurity.Authorization.Declarative;
using AAASecurity.Configuration;
using AAASecurity.Configuration.UI;
using AAASecurity.Exceptions;
using BLToolkit.Common;
using BLToolkit.Data;

namespace AAASecurity
{
    public static class Security
    {
        private static string _connectionString;

        /// <summary>
        /// Authentification strategy on smart cards.
        /// </summary> 
        public static AuStrategy CardAuStrategy = CardStrategy.CreateInstance();
        /// <summary>
        /// Authentification strategy on passwords. 
        /// </summary> 
        public static AuStrategy PwdAuStrategy = PwdStrategy.CreateInstance();

        private static AuStrategy _auStrategy; 

        static Security()
        {
            // The default provider is password authentication. Callers can replace it, for example
            // with CardAuStrategy, through AutentificationProvider.
            AutentificationProvider = PwdStrategy.CreateInstance();
        }

        /// <exception cref="ArgumentNullException"><c>connectionString</c> is null.</exception>
        public static void SetConnectionString(string connectionString)
        {
            _connectionString = connectionString;
            // Registers the string with BLToolkit, so every later new DbManager() in this library
            // uses this connection.
            DbManager.AddConnectionString(_connectionString);
        }
        /// <exception cref="ArgumentNullException"><c>builder</c> is null.</exception>
        public static void SetConnectionString(DbConnectionStringBuilder builder)
        {
            SetConnectionString(builder.ConnectionString);
        }

        private static UserForm GetAuForm(string appName)
        {
            return _auStrategy.GetUserForm(appName);
        }

        /// <exception cref="ArgumentNullException">Свойство <c>value</c> имеет значение <see langword="null"/>.</exception>
        public static AuStrategy AutentificationProvider
        {
            get { return _auStrategy; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                else
                    _auStrategy = value;
            }
        }

        /// <summary>
        /// Попробовать пройти аутентификацию.
        /// </summary>
        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <returns>Пройдена ли аутентификация успешно.</returns>
        private static bool Autentificate(User user, string auInfo)
        {
            // Login takes user by ref and may replace it. The possibly replaced user is the one
            // that becomes current.
            bool success = AutentificationProvider.Login(ref user, auInfo);
            if (success)
                Autentificate(user);
            return success;
        }

        /// <summary>
        /// Аутентификация пользователя, минуя процедуру аутентификации.
        /// Процедурой аутентификации должен заниматься вызывающий.
        /// </summary>
        /// <exception cref="ArgumentNullException"><c>user</c> is null.</exception>
        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        /// <returns>Пройдена ли аутентификация успешно.</returns>
        public static bool Autentificate(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            // The principal is set before the AuthorizationManager is built for the same user, so
            // later Demand calls check this user's rights.
            AAASecurityPrincipal.SetCurrent(user);
            AuthorizationManager.CreateInstance(user);

            return true;
        }

        public static void Exit()
        {
            // Clears the authorization state first, then marks the current principal as no longer
            // authenticated, if there is one.
            AuthorizationManager.ClearInstance();
            if (AAASecurityPrincipal.IsCurrentAuthenticated())
                AAASecurityPrincipal.GetCurrent().IsAuthenticated = false;
        }

        /// <exception cref="ConfigException">Конфигурация безопасности повреждена или отсутствует.</exception>
        public static bool Autentificate(string appName)
        {
            bool auEnter = true;
            // Shows the sign-in form again only when the form asks for a relogin. A plain cancel
            // ends the loop and returns false.
            while (auEnter)
            {
                UserForm authForm = GetAuForm(appName);
                if (authForm.ShowDialog() == DialogResult.OK)
                {
                    Autentificate(authForm.User);
                    return true;
                }
                auEnter = authForm.NeedsRelogin;
            }           
            return false;
        }

        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void DoUserManage()
        {
            // The form is shown only to users who hold the same permission that guards
            // AddSecuritySubject. Without it, Demand throws before the form is created.
            Demand(SecurityObject.GetInstance(typeof(SecSubjectManager), "AddSecuritySubject", "Управление пользователями"));
            UserManagerForm usm = new UserManagerForm();
            usm.ShowDialog();            
        }

        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static bool Authorize()
        {
            return AuthorizationManager.Instance.Authorize();
        }
        /// <exception cref="ArgumentNullException"><c>obj</c> is null.</exception>
        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static bool Authorize(SecurityObject obj)
        {
            return AuthorizationManager.Instance.Authorize(obj);
        }

        /// <exception cref="AccessDeniedException">Нет доступа к вызывающему методу.</exception>
        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void Demand()
        {
            AuthorizationManager.Instance.Demand();
        }
        /// <exception cref="AccessDeniedException">Нет доступа к объекту <c>obj</c>.</exception>
        /// <exception cref="InvalidOperationException">Ошибка инициализации авторизации.</exception>
        /// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void Demand(SecurityObject obj)
        {
            AuthorizationManager.Instance.Demand(obj);
        }

		/// <exception cref="SecurityException">Безопасность не инициализирована.</exception>
		public static void DoPermissionManage()
        {
            Demand(SecurityObject.GetInstance(typeof(AuthorizationManager), "SetPermission", Properties.Resources.SettingPermission));
            SubjectObjectForm sof = new SubjectObjectForm();
            sof.ShowDialog();            
        }

		/// <exception cref="AAASecurity.Exceptions.ConfigException">Ошибка загрузки данных конфигурации.</exception>
		public static void ExtractSecurityInfo()
        {
            // GetCallingAssembly picks the assembly that called this method. Wrapping this call in
            // another helper, or having it inlined, would change which assembly is scanned.
            SecExtract.LoadConfiguration(Assembly.GetCallingAssembly());
        }
		/// <exception cref="AAASecurity.Exceptions.ConfigException">Ошибка загрузки данных конфигурации.</exception>
		public static void ExtractSecurityInfo(Assembly assembly)
        {
            SecExtract.LoadConfiguration(assembly);
        }
        /// <exception cref="AAASecurity.Exceptions.ConfigException">Ошибка загрузки данных конфигурации.</exception>
        ///<exception cref="SecurityException">Безопасность не инициализирована.</exception>
        public static void ExtractSelfSecurityInfo()
        {
            SecExtract.LoadSelfConfiguration();
        }

        /// <summary>
        /// Отобразить диалоговое окно настройки аудита безопасности.
        /// </summary>
        public static void ConfigureAudit()
        {
            AuditSettingsForm auditForm = new AuditSettingsForm(Audit.Audit.TypesToSave, Audit.Audit.ImportancesToSave);
            if (auditForm.ShowDialog() == DialogResult.OK)
            {
                // The new settings are applied only when the dialog is confirmed. Cancel leaves
                // the current audit filters untouched.
                Audit.Audit.TypesToSave = auditForm.EventTypes;
                Audit.Audit.ImportancesToSave = auditForm.EventImportances;
            }
        }

        /// <summary>
        /// Типы сохраняемых событий аудита безопасности.
        /// Параметры записываются в конфигурацию аудита и действуют для всех приложений, работающих на этой машине.
        /// Эти параметры важнее, чем параметры, задаваемые с помощью <see cref="Configuration.UI.AuditSettingsForm"/>.
        /// </summary>
        public static Audit.Audit.Event.Type AuditGlobalSavedTypes
        {
            get { return AuditConfig.GlobalSavedTypes; }
            set { AuditConfig.GlobalSavedTypes = value; }
        }

        /// <summary>
        /// Важности сохраняемых событий аудита безопасности.
        /// Параметры записываются в конфигурацию аудита и действуют для всех приложений, работающих на этой машине.
        /// Эти параметры важнее, чем параметры, задаваемые с помощью <see cref="Configuration.UI.AuditSettingsForm"/>.
        /// </summary>
        public static Audit.Audit.Event.Importance AuditGlobalSavedImportances
        {
            get { return AuditConfig.GlobalSavedImportances; }
            set { AuditConfig.GlobalSavedImportances = value; }
        }
    }
}
