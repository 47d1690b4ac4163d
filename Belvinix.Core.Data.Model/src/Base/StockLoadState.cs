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

        // Те же уровни под именами, которыми их задают слои доступа и логики
        NONE = None,
        NoLoad = None,
        NotLoaded = None,
        Pending = None,
        Empty = None,
        Minimal = Plain,
        ReadOnly = Plain,
        Child = Plain,
        Inserted = Plain,
        IsState = Plain,
        done = Plain,
        Partial = SemiFull,
        Detailed = SemiFull,
        Loaded = Full,
        FullLoaded = Full,
        FullyLoaded = Full,
        AllLoaded = Full,
        ALL = Full,
        Deep = Full,
        SwitchStatesOnLoaded = Full
    }
}
