using System.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Controllers
{
    public partial class BookingTransferController
    {
        /// <summary>
        /// Загружает из базы сток брони клиента с информацией о бронировании и расписанием.
        /// Если у клиента нет такого стока, все выходные значения - null.
        /// </summary>
        /// <param name="clientId">Идентификатор клиента</param>
        /// <param name="bookingStockId">Идентификатор стока брони</param>
        /// <param name="clientBookingStock">Сток брони клиента</param>
        /// <param name="schedule">Расписание бронирования</param>
        /// <param name="abi">Информация о бронировании</param>
        private static void GetEntitiesFromDb(int clientId, int bookingStockId, out BookingAccountStock clientBookingStock,
            out ActivitySchedule schedule, out ActivityBookingInfo abi)
        {
            SuperAccount client = SuperAccountAccessor.CreateInstance().SelectByKey(clientId);
            clientBookingStock = client?.FindAll<BookingAccountStock>().FirstOrDefault(a => a.Id == bookingStockId);
            abi = clientBookingStock?.ActivityBookingInfo;
            schedule = abi?.ActivitySchedule;
        }
    }
}
