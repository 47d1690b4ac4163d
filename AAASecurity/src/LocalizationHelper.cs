using System.Reflection;

using AAASecurity.Authorization;
using AAASecurity.Properties;

namespace AAASecurity
{
    /// <summary>
    /// Имена защищаемых объектов и встроенных пользователей (групп).
    /// </summary>
    internal static class LocalizationHelper
    {
        public static string GetLocalizedSOName(System.Type type, SecurityObjectAttribute attr, string key)
        {
            return attr.Name;
        }

        public static string GetLocalizedSOGroup(System.Type type, SecurityObjectAttribute attr, string key)
        {
            return attr.Group;
        }

        /// <summary>
        /// Имя встроенного пользователя (группы) берется из ресурса системы защиты attr.ResourceName, если он есть.
        /// </summary>
        public static string GetLogin(Assembly asm, EmbeddedSubjectAttribute attr)
        {
            return Resources.ResourceManager.GetString(attr.ResourceName ?? attr.Name) ?? attr.Name;
        }

        /// <summary>
        /// Имя, под которым встроенный пользователь (группа) name внесен в базу (см. <see cref="GetLogin"/>).
        /// </summary>
        public static string GetMappedLogin(string name)
        {
            return Resources.ResourceManager.GetString("Login" + name) ?? name;
        }
    }
}
