using BLToolkit.DataAccess;

namespace Belvinix.Common.Misc.DataAccess
{
    /// <summary>
    ///     Расширение аттрибута NonUpdatableAttribute. Добавлен Frag Обновление полей, большие, чем 4000 символов (OnTransaction)
    /// </summary>
    public class NonUpdatableExAttribute : NonUpdatableAttribute
    {
        /// <summary>
        ///     Обновлять поля размером больше 4000 символов при сохранении.
        ///     Обычно данные поля меняются только путем прямых SQL-запросов, минуя валидацию.
        /// </summary>
        public bool OnTransactionUpdate { get; set; }
    }
}
