namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Сервисные процедуры по умолчанию (GlobalConfiguration.ServiceProcedure)
    /// </summary>
    public enum Procedure : uint
    {
        MachineName,
        ComPort,
        Startup
    }
}
