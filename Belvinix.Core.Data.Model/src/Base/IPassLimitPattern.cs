namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Шаблон ограничения проходов
    /// </summary>
    public interface IPassLimitPattern
    {
        /// <summary>
        /// Количество проходов
        /// </summary>
        int Passes { get; set; }

        /// <summary>
        /// Количество дней
        /// </summary>
        int Days { get; set; }
    }
}
