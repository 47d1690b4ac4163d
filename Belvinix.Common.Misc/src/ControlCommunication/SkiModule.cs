using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc.ControlCommunication
{
    /// <summary>
    /// Identifies which program module is communicating. Each value is set explicitly. Unknown is
    /// -1, below every real module, and its caption tells the user the module may need updating.
    /// When adding a module, give it the next unused number and a caption, and keep the existing
    /// numbers unchanged.
    /// </summary>
    public enum SkiModule
    {
        /// <summary>
        /// неизвестный модуль
        /// </summary>
        [Caption("Неизвестен (скорее всего вы не обновили данный модуль)")]
        Unknown = -1,
        /// <summary>
        /// Сервер
        /// </summary>
        [Caption("Барс Сервер")]
        BelvinixServer = 0,
        /// <summary>
        /// Кассир
        /// </summary>
        [Caption("Кассир")]
        Cashdesk = 1,
        /// <summary>
        /// Прокат
        /// </summary>
        [Caption("Прокат")]
        Lease = 2,
        /// <summary>
        /// Администратор
        /// </summary>
        [Caption("Администратор")]
        Administrator = 3,
        /// <summary>
        /// Кассовый терминал
        /// </summary>
        [Caption("Кассовый терминал")]
        R2D2 = 4,
        /// <summary>
        /// Фаркардс
        /// </summary>
        [Caption("Фаркардс")]
        FarCards = 5,
        [Caption("Фаркардс")]
        DASH_EXTPOS = FarCards,
        /// <summary>
        /// Сервер мобильных терминалов
        /// </summary>
        [Caption("Сервер мобильных терминалов")]
        MobileService = 6,
        /// <summary>
        /// Сервер GAT Info
        /// </summary>
        [Caption("Сервер GAT Info")]
        GatInfoService = 7,
        /// <summary>
        /// Сервис взаимодействия с терминалами
        /// </summary>
        [Caption("Сервис терминалов")]
        SkiTerminalService = 8,
        /// <summary>
        /// Сервис резервирования инвентаря
        /// </summary>
        [Caption("Сервис резервирования инвентаря")]
        SkiLeaseReservation = 9,
        /// <summary>
        /// Сервис статистики
        /// </summary>
        [Caption("Служба статистики")]
        SkiStatsService = 10,

        /// <summary>
        /// Сервис обмена с POOL
        /// </summary>
        [Caption("Служба обмена данными с пуллом")]
        PoolDataExchange = 11,

        [Caption("Ведомый терминал")]
        SlaveTerminal = 12
    }
}
