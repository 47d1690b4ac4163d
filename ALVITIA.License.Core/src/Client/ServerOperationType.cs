/*
 * Kinds of requests a license server client can send.
 */
namespace ALVITIA.License.Core.Client
{
    /// <summary>
    /// Операция сервера лицензий
    /// </summary>
    public enum ServerOperationType
    {
        Login,
        Logout,
        RequireLicense,
        RequireModule,
        IncrementPacket,
        Version,
        Echo,
        GetPacket
    }
}
