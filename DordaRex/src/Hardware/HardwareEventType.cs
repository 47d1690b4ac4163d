/*
 * Numeric codes for hardware and server events, grouped by thousands: connection, server, access
 * decision, pass result, controller, open command and offline log; the codes are explicit, so
 * inserting a member does not shift the others.
 */
using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    public enum HardwareEventType
    {
        /// <summary>
        /// 1000 range: state of the link to a controller.
        /// </summary>
        [Caption("Связь установлена")]
        ControllerConnected = 1000,

        [Caption("Связь разорвана")]
        ControllerDisconnected = 1001,

        [Caption("Связь отсутствует")]
        ControllerNotAnswer = 1002,

        /// <summary>
        /// 2000 range: server start and stop.
        /// </summary>
        [Caption("Сервер запущен")]
        ServerStarted = 2000,

        [Caption("Сервер остановлен")]
        ServerStopped = 2001,

        //Доступ разрешен
        [Caption("Доступ разрешен")]
        PassAccess = 3000,

        //Доступ запрещен
        [Caption("Доступ запрещен")]
        PassBlock = 3001,

        /// <summary>
        /// 4000 range: outcome of a pass.
        /// </summary>
        [Caption("Проход совершен")]
        PassComplete = 4000,

        [Caption("Проход отменен")]
        PassFail = 4001,

        [Caption("Проход по внутренней базе")]
        PassInternalComplete = 4002,

        /// <summary>
        /// 5000 range: events from the controller itself, including time synchronization.
        /// </summary>
        [Caption("Событие контроллера")]
        McuEvent = 5000,

        [Caption("Синхронизация времени")]
        McuTimeSyncro = 5001,

        /// <summary>
        /// 6000 range: a pass opened by command and its outcome.
        /// </summary>
        [Caption("Открытие прохода")]
        CommandOpen = 6000,

        [Caption("Проход совершен по открытию")]
        CommandPassComplete = 6001,

        [Caption("Проход по открытию отменен")]
        CommandPassFail = 6002,

        //OFFLine
        [Caption("Проход OFFLine")]
        LogPassComplete = 7000,

        /// <summary>
        /// Offline log codes run from 7000 to 7011 without gaps; the Half variants from 7003 repeat
        /// 7000 to 7002 for passes begun online.
        /// </summary>
        [Caption("Отказ от прохода OFFLine")]
        LogPassFail = 7001,

        [Caption("Неизвестный код завершения обслуживания OFFLine (сбой)")]
        LogPassUnknown = 7002,

        [Caption("Проход OFFLine, начатый ONLine")]
        LogPassHalfComplete = 7003,

        [Caption("Отказ от прохода OFFLine, начатый ONLine")]
        LogPassHalfFail = 7004,

        [Caption("Неизвестный код завершения обслуживания OFFLine (сбой), начатый ONLine")]
        LogPassHalfUnknown = 7005,

        [Caption("Блокировка в режиме OFFLine")]
        LogPassBlock = 7006,

        [Caption("Включение контроллера")]
        LogEnable = 7007,

        [Caption("Взлом")]
        LogBrute = 7008,

        [Caption("Восстановление")]
        LogRecovery = 7009,

        [Caption("Проход без разрешения")]
        LogCrack = 7010,

        [Caption("Выключение контроллера")]
        LogDisable = 7011,

        /// <summary>
        /// Catch-all controller event, set apart at 7020, which leaves 7012 to 7019 unassigned.
        /// </summary>
        [Caption("Событие контроллера")]
        LogStrange = 7020
    }
}
