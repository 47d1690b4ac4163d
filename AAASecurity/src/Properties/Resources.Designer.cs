namespace AAASecurity.Properties {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AAASecurity.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Журнал аудита очищен.
        /// </summary>
        internal static string AuditClearJournal {
            get {
                return ResourceManager.GetString("AuditClearJournal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Изменены типы сохраняемых событий аудита: {0}.
        /// </summary>
        internal static string AuditSettingEventTypeFormat {
            get {
                return ResourceManager.GetString("AuditSettingEventTypeFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Изменены важности сохраняемых событий аудита: {0}.
        /// </summary>
        internal static string AuditSettingImportanceFormat {
            get {
                return ResourceManager.GetString("AuditSettingImportanceFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка авторизации.
        /// </summary>
        internal static string AuthirizationError {
            get {
                return ResourceManager.GetString("AuthirizationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Карта уже выдана пользователю .
        /// </summary>
        internal static string CardIsGivenToTheUser {
            get {
                return ResourceManager.GetString("CardIsGivenToTheUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Общие.
        /// </summary>
        internal static string CommonGroup {
            get {
                return ResourceManager.GetString("CommonGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Создание: {0} "{1}".
        /// </summary>
        internal static string CreatingGroupUserFormat {
            get {
                return ResourceManager.GetString("CreatingGroupUserFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Удаление: {0} "{1}".
        /// </summary>
        internal static string DeletingUserGroupAuditFormat {
            get {
                return ResourceManager.GetString("DeletingUserGroupAuditFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to группа.
        /// </summary>
        internal static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Недопустимая связь пользователя с группой.
        /// </summary>
        internal static string IllegalRelationUserToGroup {
            get {
                return ResourceManager.GetString("IllegalRelationUserToGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Неверные данные для входа.
        /// </summary>
        internal static string IncorrectAuInfo {
            get {
                return ResourceManager.GetString("IncorrectAuInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Неверное имя.
        /// </summary>
        internal static string IncorrectName {
            get {
                return ResourceManager.GetString("IncorrectName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Неверный пароль.
        /// </summary>
        internal static string IncorrectPassword {
            get {
                return ResourceManager.GetString("IncorrectPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователю "{0}" запрещено: {1}.
        /// </summary>
        internal static string PermissionDenided {
            get {
                return ResourceManager.GetString("PermissionDenided", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Попытка входа заблокированного пользователя.
        /// </summary>
        internal static string PwdStrategy_Login_BlockedUserAttempt {
            get {
                return ResourceManager.GetString("PwdStrategy_Login_BlockedUserAttempt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь "{0}" исключен из группы "{1}".
        /// </summary>
        internal static string RemovingUserFromGroupAuditFormat {
            get {
                return ResourceManager.GetString("RemovingUserFromGroupAuditFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}.{1} не является защищаемым объектом.
        /// </summary>
        internal static string SecExtractObjectIsNoProrectedFormat {
            get {
                return ResourceManager.GetString("SecExtractObjectIsNoProrectedFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Переименование: {0} "{1}" в "{2}".
        /// </summary>
        internal static string SecSubjectManager_Rename {
            get {
                return ResourceManager.GetString("SecSubjectManager_Rename", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь "{0}" заблокирован.
        /// </summary>
        internal static string SecSubjectManager_Rename_BlockUser {
            get {
                return ResourceManager.GetString("SecSubjectManager_Rename_BlockUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь "{0}" разблокирован.
        /// </summary>
        internal static string SecSubjectManager_Rename_UnblockUser {
            get {
                return ResourceManager.GetString("SecSubjectManager_Rename_UnblockUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Контекст безопасности не загружен.
        /// </summary>
        internal static string SecurityContextIsNotLoaded {
            get {
                return ResourceManager.GetString("SecurityContextIsNotLoaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь "{0}" включен в группу "{1}".
        /// </summary>
        internal static string SettingGroupToUserAuditFormat {
            get {
                return ResourceManager.GetString("SettingGroupToUserAuditFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Назначение прав.
        /// </summary>
        internal static string SettingPermission {
            get {
                return ResourceManager.GetString("SettingPermission", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to пользователь.
        /// </summary>
        internal static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь или группа с именем "{0}" уже существует.
        /// </summary>
        internal static string UserOrGroupAlreadyExistsFormat {
            get {
                return ResourceManager.GetString("UserOrGroupAlreadyExistsFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь или группа не найдены.
        /// </summary>
        internal static string UserOrGroupIsNotPresent {
            get {
                return ResourceManager.GetString("UserOrGroupIsNotPresent", resourceCulture);
            }
        }
    }
}
