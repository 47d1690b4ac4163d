using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc
{
    /// <summary>Класс описывает настройки нотификаций</summary>
    [XmlType("abstract:NotificationConfiguration", AnonymousType = true)]
    public abstract class NotificationConfiguration : EditableObject<NotificationConfiguration>
    {
        /// <summary>Использовать нотификацию</summary>
        [Parameter(false)]
        public abstract bool UseNotification { get; set; }

        /// <summary>Адрес сервера</summary>
        [Parameter("http://notificationserver:9070/SkiNotification")]
        public abstract string NotificationUrl { get; set; }
    }
}
