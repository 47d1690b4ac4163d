/*
 * Kinds of template, each with a Caption label, numbered 0 to 3; None (0) means the type was not
 * given.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Misc
{
	public enum ShablonType
	{
		[Caption("Тип не указан")] None = 0,
		[Caption("Карта")] Card = 1,
		[Caption("Заказ на резервирование инвентаря")] ReservationOrder = 2,
		[Caption("Билет на мероприятие")] PlaceBookingTicket = 3
	}
}
