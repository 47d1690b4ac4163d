namespace Belvinix.Core.Data.Access.Base {
    /// <summary>
    /// Класс настроек загружика данных
    /// </summary>
    public static class DataAccessConfig {
        /// <summary>
        /// Off by default; shared process-wide.
        /// </summary>
        public static bool UseParallelUpload = false;
    }
}
