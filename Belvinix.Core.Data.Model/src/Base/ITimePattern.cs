namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Интерфейс признака наличия временного шаблона
    /// </summary>
    public interface ITimePattern
    {
        /// <summary>
        /// Временной шаблон
        /// </summary>
        TimePattern TimePattern { get; set; }
    }
}
