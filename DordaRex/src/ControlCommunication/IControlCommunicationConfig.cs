namespace DordaRex.ControlCommunication
{
    /// <summary>
    /// Параметры для настроек компьютера
    /// </summary>
    public interface IControlCommunicationConfig
    {
        /// <summary>
        /// Caption, host, port and name that a controller driver supplies for the link.
        /// </summary>
        string Caption { get; }
        string Host { get; }
        int Port { get; }
        string Name { get; }
    }
}
