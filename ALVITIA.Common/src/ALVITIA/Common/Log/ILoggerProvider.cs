namespace ALVITIA.Common.Log
{
    /// <summary>
    /// Поставщик ISimpleLogger
    /// </summary>
    public interface ILoggerProvider
    {
        /// <summary>
        /// Экземепляр ISimpleLogger
        /// </summary>
        ISimpleLogger Logger { get; }
    }
}
