using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Properties;
using DordaRex;

namespace Belvinix.Core
{
    public static partial class BlocksHelper
    {
        /// <summary>
        /// Отказывает персоналу в проходе через считыватель бронирования (задана активность и место),
        /// если у него нет действующей брони этой активности.
        /// </summary>
        /// <param name="pass">
        /// Данные прохода в универсальном формате
        /// </param>
        /// <param name="now">
        /// Дата и время на сервере
        /// </param>
        /// <param name="message">
        /// Сообщение для индикатора хода
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Истина - если должен быть отказ
        /// </returns>
        private static bool DenyStuffWithoutBooking(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            message = string.Empty;
            ind = Indicate.CreateInstance();
            Reader reader = (Reader)pass.Reader;
            if (reader.ActivityId <= 0 || reader.ActivityPlaceId <= 0)
            {
                return false;
            }
            SuperAccount client = ((SkiPassContext)pass.PassContext).Client;
            if (!client.IsStuff)
            {
                return false;
            }
            // Действующая бронь - как в BookingAccountStock.IsActiveEx, но на время прохода.
            bool hasBooking = client.FindAll<BookingAccountStock>().Any(
                a => a.ActivityBookingInfo.ActivitySchedule.ActivityId == reader.ActivityId
                     && (a.GetStatus(now) == ActivityBookingInfoStatus.Booked
                         || a.GetStatus(now) == ActivityBookingInfoStatus.AutoBooked));
            if (!hasBooking)
            {
                message = Resources.BlocksHelper_DenyStuffWithoutBooking;
                ind = DenyIndicate;
                return true;
            }
            return false;
        }
    }
}
