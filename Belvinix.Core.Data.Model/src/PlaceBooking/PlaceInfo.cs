namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>Информация о месте на конкретный сеанс</summary>
    public class PlaceInfo
    {
        /// <summary>Создаёт экземпляр класса <see cref="PlaceInfo"/>.</summary>
        public PlaceInfo()
        {
        }

        /// <summary>Создаёт экземпляр класса <see cref="PlaceInfo"/>.</summary>
        /// <param name="scheduleId">Идентификатор сеанса.</param>
        /// <param name="reserveQuantity">Количество зарезервированных мест.</param>
        /// <param name="bookedPlaces">Количество мест, занятых бронированием/продажей.</param>
        public PlaceInfo(int scheduleId, decimal reserveQuantity, decimal bookedPlaces)
        {
            ActivityScheduleId = scheduleId;
            ReserveQuantity = reserveQuantity;
            BookedPlaces = bookedPlaces;
        }

        /// <summary>Сеанс</summary>
        public int ActivityScheduleId { get; set; }

        /// <summary>Количество зарезервированных мест</summary>
        public decimal ReserveQuantity { get; set; }

        /// <summary>Количество занятых мест бронированием/продажей</summary>
        public decimal BookedPlaces { get; set; }

        /// <summary>Общее количество зарезервированных и занятых бронированием/продажей мест</summary>
        public decimal BookedAndReservedPlaces 
        {
            get
            {
                // Example: 2 reserved and 3 booked give 5 places taken on the session.
                return ReserveQuantity + BookedPlaces;
            }
        }
    }
}
