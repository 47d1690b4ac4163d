namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// Контекст переключения на пользовательские мобильные интерфейсы.
    /// </summary>
    public class MobileViewContext
    {
        /// <summary>
        /// Идентификатор интерфейса
        /// </summary>
        public int ViewId;
        
        /// <summary>
        /// Ключ кэширования
        /// </summary>
        public byte[] KeyHash;
    }
}
