/*
 * Lists receipt printer kinds, each with a Caption label; the values run without gaps from -1 to
 * 11.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Misc
{
    public enum PrintType
    {
        [Caption("Нет принтера")]
        None = -1,
        [Caption("Прим")]
        Prim = 0,
        [Caption("АТОЛ")]
        Bixolon = 1,
        [Caption("Билетный")]
        Zebra = 2,
        /// <summary>
        /// This is separate from None (-1): its caption reads "without fiscal registrar (on
        /// credit)", while the caption of None reads "no printer", so code must test the two values
        /// apart.
        /// </summary>
        [Caption("Без ФР (в долг)")]
        NoPrinter = 3,
        [Caption("Штрих-ФР-К (4.6)")]
        Shtrih = 4,
        [Caption("Виртуальный")]
        VirtPrinter = 5,
        [Caption("Неф. Биксолон")]
        BixNoFisc = 6,
        [Caption("MINI-ФП6")]
        MINIFP6 = 7,
        [Caption("BixolonPlusII")]
        BixolonPlusII = 8,
        [Caption("Штрих-М-ФР-К (4.12)")]
        ShtrihMFRK = 9,
        [Caption("BixolonPlusIII(Usb)")]
        BixolonPlusIII = 10,
        [Caption("Custom VKP80II(Usb)")]
        VKP80II = 11
    }
}
