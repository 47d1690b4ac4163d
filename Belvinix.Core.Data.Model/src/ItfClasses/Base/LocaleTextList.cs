using System.Linq;
using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using System.Globalization;

namespace Belvinix.Core.Data.Model.ItfClasses.Base
{
    /// <summary> Список локализованных сообщений </summary>
    public class LocaleTextList : EditableList<LocaleEntry>
    {
        /// <summary> Получить сообщение для указанной культуры </summary>
        /// <param name="cultureName">Наименование культуры</param>
        /// <returns>Объект сообщения</returns>
        public LocaleEntry GetText(string cultureName)
        {
            // new CultureInfo throws if the culture name is unknown.
            return GetText(new CultureInfo(cultureName));
        }

        /// <summary> Получить сообщение для указанной культуры </summary>
        /// <param name="cultureInfo">Культура</param>
        /// <returns>Объект сообщения</returns>
        public LocaleEntry GetText(CultureInfo cultureInfo)
        {
            // Search order is exact culture, then an entry whose parent is the requested culture,
            // then the same two checks with the requested culture's parent. For "ru-RU", an entry
            // "ru" is found at step three; for "ru", an entry "ru-RU" is found at step two.
            // Returns null when nothing matches.
            LocaleEntry ret;
            ret = this.Where(a => cultureInfo.Equals(a.Culture)).FirstOrDefault();
            if (ret != null)
                return ret;
            ret = this.Where(a => cultureInfo.Equals(a.Culture.Parent)).FirstOrDefault();
            if (ret != null)
                return ret;
            // The parent checks are skipped for neutral cultures, whose parent is the invariant
            // culture.
            if (!cultureInfo.Parent.Equals(CultureInfo.InvariantCulture))
            {
                ret = this.Where(a => cultureInfo.Parent.Equals(a.Culture)).FirstOrDefault();
                if (ret != null)
                    return ret;
                ret = this.Where(a => cultureInfo.Parent.Equals(a.Culture.Parent)).FirstOrDefault();
                if (ret != null)
                    return ret;
            }
            return null;
        }

        /// <summary> Добавить локализованное сообщение для указанной культуры </summary>
        /// <param name="cultureInfo">Культура</param>
        /// <param name="text">Текст сообщения</param>
        /// <returns>Объект сообщения</returns>
        public LocaleEntry Add(CultureInfo cultureInfo, string text)
        {
            LocaleEntry ret = EditableObject<LocaleEntry>.CreateInstance();
            ret.Culture = cultureInfo;
            ret.Text = text;
            // No duplicate check is made, so a second entry for the same culture is added but
            // never returned by GetText.
            base.Add(ret);
            return ret;
        }

        /// <summary> Добавить локализованное сообщение для указанной культуры </summary>
        /// <param name="cultureName">Наименование культуры</param>
        /// <param name="text">Текст сообщения</param>
        /// <returns>Объект сообщения</returns>
        public LocaleEntry Add(string cultureName, string text)
        {
            return Add(new CultureInfo(cultureName), text);
        }

    }
}
