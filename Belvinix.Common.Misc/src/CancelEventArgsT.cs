namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Аргументы обобщенного события с возможностью отмены
    /// </summary>
    /// <typeparam name="T">Тип сущности события</typeparam>
    public class CancelEventArgsT<T> : EventArgsT<T>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="target">Сущность, по которой генерируется событие</param>
        /// <param name="defaultCancelValue">Значение по умолчанию для отмены</param>
        public CancelEventArgsT(T target, bool defaultCancelValue)
            : base(target)
        {
            // Handlers may read the preset value and leave it unchanged, so the default decides
            // the outcome when nobody sets Cancel.
            Cancel = defaultCancelValue;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="target">Сущность, по которой генерируется событие</param>
        public CancelEventArgsT(T target)
            : this(target, false)
        { }

        /// <summary>
        /// Отменить действие
        /// </summary>
        public bool Cancel { get; set; }
    }
}
