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

        [Caption("Запрет оплаты бронью")]
        Denied = DenyBooking
    }
}
