/*
 * Stores a member as an XML string using XmlSerializer for the member's declared type. GetValue
 * serializes the member's value, and a null value gives the schema's default string null value.
 * SetValue deserializes non-empty text. For empty or null text it assigns an empty string or a new
 * instance, unless the member carries NoInstanceAttribute, in which case it assigns null.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc.DataAccess
{
    /// <summary>
    /// Маппер
    /// </summary>
    public class SerializationMapper : MemberMapper
    {
        /// <summary>
        /// Получить значение
        /// </summary>
        public override object GetValue(object o)
        {
            var value = base.GetValue(o);
            if (value == null)
            {
                return MappingSchema.DefaultStringNullValue;
            }

            var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor.GetAccessor(MemberAccessor.Type).Type);

            // Newline characters are written as character entities instead of raw line breaks.
            var settings = new XmlWriterSettings
                {
                    NewLineHandling = NewLineHandling.Entitize
                };

            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, settings))
                {
                    serializer.Serialize(writer, value);

                    // GetBuffer returns the whole internal buffer, including unused capacity
                    // filled with zero bytes, and Trim('\0') strips that padding from the text.
                    return Encoding.UTF8.GetString(ms.GetBuffer()).Trim('\0');
                }
            }
        }

        /// <summary>
        /// Установить значение
        /// </summary>
        public override void SetValue(object o, object value)
        {
            // A non-string database value is read through its ToString text.
            var strValue = value == null ? string.Empty : value.ToString();
            var type = MemberAccessor.Type;
            object objValue = null;

            if (!string.IsNullOrEmpty(strValue))
            {
                var serializer = XmlSerializerHelper.GetSerializer(TypeAccessor.GetAccessor(type).Type);

                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(strValue)))
                {
                    ms.Position = 0;
                    objValue = serializer.Deserialize(ms);
                }
            }
            else if (MemberAccessor.GetAttribute<NoInstanceAttribute>() == null)
            {
                // Strings get an empty string, and other types get a new instance from
                // TypeAccessor.CreateInstanceEx.
                objValue = type == typeof(string) ? string.Empty : TypeAccessor.CreateInstanceEx(type);
            }

            base.SetValue(o, objValue);
        }
    }
}
