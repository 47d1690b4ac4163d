/*
 * Saves and loads a single object of type T as UTF-8 XML. Load must use the same T that the file
 * was saved with.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ALVITIA.Common
{
    /// <summary>
    /// Сохранение и загрузка настроек в XML-файле (XmlSerializer, UTF-8)
    /// </summary>
    public static class ConfigManager
    {
        public static void Save<T>(string fileName, T config)
        {
            // false truncates an existing file instead of appending to it.
            using (var writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, config);
            }
        }

        public static void Load<T>(string fileName, out T config)
        {
            using (var reader = new StreamReader(fileName, Encoding.UTF8))
            {
                config = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
