/*
 * Broad item categories, each with a Caption label, numbered 0 to 2 from AnyInventory to
 * AnyAbonement.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.SkiRules
{
    public enum ExtendedCategory
    {
        [Caption("Любой инвентарь")]
        AnyInventory = 0,

        [Caption("Любой билет")]
        AnyTicket,

        [Caption("Любой абонемент")]
        AnyAbonement,
    }
}
