namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Интерфейс признака, указывающего, что тип всегда разематывает пачку на отдельные экземпляры.
    /// </summary>
    public interface IAllwaysGenerate
    {
        /// <summary>
        /// Необходимо всегда разматывать пачку
        /// </summary>
        bool AllwaysGenerate { get; }
    }
}
