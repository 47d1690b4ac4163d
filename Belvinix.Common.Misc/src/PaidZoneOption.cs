using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc
{
    /// <summary>Класс описывает настройки платной зоны</summary>
    [XmlType(AnonymousType = true)]
    public abstract class PaidZoneOption : EditableObject<PaidZoneOption>
    {
        [Parameter(-1)]
        public abstract int ZoneId { get; set; }

        /// <summary>Разрешения на зоне.Битовая маска BelvinixProtocol.Translate.WsSchema.ZonePermission</summary>
        [Parameter(0)]
        public abstract int ZonePermission { get; set; }

        /// <summary>Регистрация на входе в зону BelvinixProtocol.Translate.WsSchema.RegistrationMode</summary>
        [Parameter(0)]
        public abstract int RegistrIn { get; set; }

        /// <summary>Регистрация на выходе из зоны BelvinixProtocol.Translate.WsSchema.RegistrationMode</summary>
        [Parameter(0)]
        public abstract int RegistrOut { get; set; }

        /// <summary>Идентификатор вида деятельности. Код деятельности из справочника. Если код деятельности не указан(отрицательный),то деятельность при сохранении будет определяться по маске зон ZonePermission(битовой маске разрешений BelvinixProtocol.Translate.WsSchema.ZonePermission)</summary>
        [Parameter(0)]
        public abstract int ActivityId { get; set; }

        /// <summary>Идентификатор места действия. Если неуказан(отрицательный), то место действия определяется по маске зон PlaceId(битовой маске разрешений BelvinixProtocol.Translate.WsSchema.ZonePermission) Если место закрыто для деятельности, запись в журнал запрещается</summary>
        [Parameter(0)]
        public abstract int PlaceId { get; set; }

        /// <summary>Если true - в случае его выхода из зоны, лицензия закрывается, чтобы не плодить зависшие проходы(например парковочные талончики)</summary>
        [Parameter(false)]
        public abstract bool OutputFinal { get; set; }

        /// <summary>Зона позволяет входить</summary>
        /// <returns><c>true</c> Если в настройках разрешен вход</returns>
        public bool CanIn()
        {
            // ZonePermission is compared as a whole value, not bit by bit: 1 allows entry only, 3
            // allows entry and exit. Any other value, such as the default 0 or 7, allows no entry.
            return (ZonePermission == 1) || (ZonePermission == 3);
        }

        /// <summary>Зона позволяет выходить</summary>
        /// <returns><c>true</c> если в настройках разрешен выход</returns>
        public bool CanOut()
        {
            // Exit is allowed only for exactly 2 or 3. 1 and every other value deny it.
            return (ZonePermission == 2) || (ZonePermission == 3);
        }

        /// <summary>
        /// Registration on entry needs two things: entry must be allowed, and RegistrIn must be
        /// exactly 1. With ZonePermission 2 this is false whatever RegistrIn holds.
        /// </summary>
        public bool CanRegisterIn()
        {
            return CanIn() && RegistrIn == 1;
        }

        /// <summary>
        /// The exit counterpart: it needs CanOut() and RegistrOut equal to exactly 1.
        /// </summary>
        public bool CanRegisterOut()
        {
            return CanOut() && RegistrOut == 1;
        }
    }
}
