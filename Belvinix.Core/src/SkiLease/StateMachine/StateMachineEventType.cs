namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Values are implicit: System 0, Command 1, Notification 2, External 3. A default value reads
    /// as System, and reordering changes the numbers.
    /// </summary>
    public enum StateMachineEventType
    {
        /// <summary>
        /// Системное событие. Не должно бы, быть на момент интеграции.
        /// </summary>
        System,

        /// <summary>
        /// Команда контроллеру от пользователя, включая действия кассира.
        /// </summary>
        Command,

        /// <summary>
        /// МАШНЕЕ Событие на входе, в том числе следствие от успешно отработанных команд.
        /// </summary>
        Notification,

        /// <summary>
        /// Интерфейс во внешний мир, будь то действия пользователя или экзотические воздействия.
        /// </summary>
        External
    }
}
