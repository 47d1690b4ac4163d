/*
 * Defines three booking payment modes, mixed, booking only and booking denied, each with a
 * caption, plus aliases that reuse those values and captions.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// Values are explicit, with Mixed as 0 so an unset field allows mixed payment.
    /// </summary>
    public enum BookingPayMethod
    {
        [Caption("Смешанная оплата")]
        Mixed = 0,

        [Caption("Оплата только бронью")]
        BookingOnly = 1,

        [Caption("Запрет оплаты бронью")]
        DenyBooking = 2,

        /// <summary>
        /// An alias shares its target's numeric value, so Denied equals DenyBooking, and converting
        /// the value back to a name may yield either.
        /// </summary>
        [Caption("Запрет оплаты бронью")]
        Denied = DenyBooking,

        [Caption("Смешанная оплата")]
        AllowBooking = Mixed,

        [Caption("Смешанная оплата")]
        BookingPrice = Mixed,

        [Caption("Смешанная оплата")]
        Abonement = Mixed,

        [Caption("Смешанная оплата")]
        AbonementMoney = Mixed,

        [Caption("Смешанная оплата")]
        Cash = Mixed,

        /// <summary>
        /// Cashless and Black equal 1, so they mean booking only, not mixed payment.
        /// </summary>
        [Caption("Оплата только бронью")]
        Cashless = BookingOnly,

        [Caption("Оплата только бронью")]
        Black = BookingOnly,

        [Caption("Запрет оплаты бронью")]
        PayInAdvance = DenyBooking,

        [Caption("Запрет оплаты бронью")]
        OnArrival = DenyBooking,

        [Caption("Запрет оплаты бронью")]
        Money = DenyBooking,

        [Caption("Запрет оплаты бронью")]
        Robot = DenyBooking
    }
}
