using System;
using System.ComponentModel;
using ALVITIA.Common.Caption;
using Belvinix.Common.Captions;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection
{
    /// <summary>
    /// Типы объектов
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum SchemeObjectType
    {
        /// <summary>
        /// Место
        /// </summary>
        [Caption(typeof(SchemeObjectTypeCaptions), "Place")]
        [EnumMember()]
        Place,
        /// <summary>
        /// Схема
        /// </summary>
        [Caption(typeof(SchemeObjectTypeCaptions), "Scheme")]
        [EnumMember()]
        Scheme,
        /// <summary>
        /// Дополнительный объект
        /// </summary>
        [Caption(typeof(SchemeObjectTypeCaptions), "Misc")]
        [EnumMember()]
        Misc,
        /// <summary>
        /// Не отображается на схеме
        /// </summary>
        [Caption(typeof(SchemeObjectTypeCaptions), "NonDrawable")]
        [EnumMember()]
        NonDrawable
    }
}
