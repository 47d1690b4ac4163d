namespace ALVITIA.License.Core.Client
{
    /// <summary>
    /// Стадия выполнения операции сервера лицензий
    /// </summary>
    public enum OperationStage
    {
        Before,
        After,
        Error,
        Finally,
        /// <summary>
        /// Операция завершилась неудачей (прежнее имя Error)
        /// </summary>
        End = Error
    }
}
