using ALVITIA.Common.Caption;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belvinix.Common.Captions;

namespace Belvinix.Common.PlaceSelection
{
    /// <summary>
    /// Статусы мест
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    [DataContract]
    public enum PlaceStatus
    {
        /// <summary>
        /// Без статуса
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "None")]
        None,
        /// <summary>
        /// Место свободно
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Free")]
        Free,
        /// <summary>
        /// Выбрано абстрактным сервисом
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Selected")]
        Selected,
        /// <summary>
        /// Выбрано для дальнейшей продажи
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "SelectedByMine")]
        SelectedByMine,
        /// <summary>
        /// Зарезервировано (включает в себя выбранные места при подтверждении заказа)
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Reserved")]
        Reserved,
        /// <summary>
        /// Продано
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Sold")]
        Sold,
        /// <summary>
        /// Забронировано
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Broken")]
        Broken,
        /// <summary>
        /// Занято
        /// </summary>
        [EnumMember()]
        [Caption(typeof(PlaceStatusCaptions), "Occupied")]
        Occupied
   }
}
