/*
 * Flags for what a tariff depends on, and the order in which money and bonus are used to pay.
 */
using System;
using BLToolkit.Data.Linq;
using BLToolkit.Mapping;
using ALVITIA.Common;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// The flag values are powers of two, so they combine; ByDaySchedule is 3 (DayType | Schedule),
    /// so HasFlag(ByDaySchedule) needs both bits set.
    /// </summary>
    [Flags]
    public enum TarriffDependence
    {
        None,
        DayType = 1,

        Schedule = 2,

        Extended = 4,

        // Имена, под которыми зависимости задаёт построитель расширений тарифа
        ByDayType = DayType,
        BySchedule = Schedule,
        ByDaySchedule = DayType | Schedule,
        Complex = Extended
    }

    public enum OrderOfPayments
    {
        [Caption("Сначала деньги")]
        MoneyFirst = 0,

        [Caption("Сначала бонус")]
        BonusFirst = 1
    }
}
