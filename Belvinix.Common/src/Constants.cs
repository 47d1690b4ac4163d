namespace Belvinix.Common
{
    /// <summary>
    /// Постоянные значения свойств модуля Бронирования
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Основной адрес Сервиса Выбора Места
        /// </summary>
        public const string PlaceSelectionMainEndpointAddressKey = "SkiBelvinix2.PlaceSelectionService.MainEndpointAddress";

        /// <summary>
        /// Адрес уведомлений Сервиса Выбора Места
        /// </summary>
        public const string PlaceSelectionNotificationEndpointKey = "SkiBelvinix2.PlaceSelectionService.NotificationEndpoint";
    }
}
