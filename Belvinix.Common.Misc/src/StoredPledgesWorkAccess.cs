/*
 * Access levels for stored-pledge work, each with a display caption.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc
{
    public enum StoredPledgesWorkAccess
    {
        [Caption("Запретить")]
        Deny = 0,
        [Caption("Разрешить")]
        Allow = 1,
        [Caption("Автоматически брать и возвращать")]
        Auto = 2,
        /// <summary>
        /// Aliases: NoAccess equals Deny (0) and EnabledAll equals Auto (2).
        /// </summary>
        [Caption("Запретить")]
        NoAccess = Deny,
        [Caption("Автоматически брать и возвращать")]
        EnabledAll = Auto
    }
}
