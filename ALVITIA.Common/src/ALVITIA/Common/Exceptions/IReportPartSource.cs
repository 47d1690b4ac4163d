namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Источник дополнительных сведений для отчёта об ошибке (регистрируется в ErrorMessageReporter.RegistredSources)
    /// </summary>
    public interface IReportPartSource
    {
        /// <summary>
        /// Строка для печати в журнал об обработке исключений
        /// </summary>
        string GetReportPart();

        /// <summary>
        /// Название источника
        /// </summary>
        string ReportPartSourceName { get; }
    }
}
