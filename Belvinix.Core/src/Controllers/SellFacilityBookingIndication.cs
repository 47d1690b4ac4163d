using Belvinix.Core.Composite.Stirrup;

namespace Belvinix.Core.Controllers
{
	/// <summary>
	/// Доп параметры для Аренды базы
	/// </summary>
	public class SellFacilityBookingIndication : IndicationInfo
	{
		/// <summary>
		/// Подтверждение бронирования Аренды
		/// </summary>
		public SellFacilityBookingIndication()
		{
		}

		/// <summary>
		/// Тип доступа. В данный момент canbreservated | canbeconfirmed
		/// </summary>
		public Belvinix.Core.Data.Model.PlaceBooking.BookingAccountStock AccessType;
	}
}
