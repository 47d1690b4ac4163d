namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Уровень загрузки.
    /// </summary>
    /// <remarks>
    /// Для удобства потребления акутального состояния объекта и склеивания уровней,
    /// значения перечисления должны иметь целочисленные значения от 0 до [количество элементов перечисления - 1] соответственно порядку объявления в перечислении.
    /// </remarks>
    public enum StockLoadState
    {
        /// <summary>
        /// Пустота. Загрузки.
        /// </summary>
        None,
        /// <summary>
        /// Загрузка собственных свойств объекта.
        /// </summary>
        Plain,
        /// <summary>
        /// Загрузка собственных свойств объекта и прямых, уже загруженных зависимостей.
        /// </summary>
        SemiFull,
        /// <summary>
        /// Загрузка всех связанных сущностей и их поддеревьев.
        /// </summary>
        Full,

        // Имена состояний, которыми пользуются классы доступа к данным (006)
        Partial = Plain,
        Minimal = Plain,
        ReadOnly = Plain,
        IsState = Plain,
        Inserted = Plain,
        done = Plain,
        Child = SemiFull,
        SwitchStatesOnLoaded = SemiFull,
        Loaded = Full,
        FullyLoaded = Full,
        FullLoaded = Full,
        AllLoaded = Full,
        Deep = Full,
        Detailed = Full
    }
}
