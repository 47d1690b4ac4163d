/*
 * WCF contract between a licensed application and the license server; every call except Login and
 * Version takes the session id that Login returned.
 */
using System;
using System.ServiceModel;
using ALVITIA.License.Core.Properties;
using ALVITIA.License.Core.Server.Results;

namespace ALVITIA.License.Core.Server.Contracts
{
    /// <summary>
    /// Client-Server operations
    /// </summary>
    [ServiceContract]
    public interface ISoftwareLicenseServer
    {
        /// <summary>
        /// ClientWorker passes the machine name, and a successful result carries the SessionId used
        /// by all later calls.
        /// </summary>
        [OperationContract]
        LoginResult Login(string hostName);

        /// <summary>
        /// ClientWorker drops its local session, license and module before sending this.
        /// </summary>
        [OperationContract]
        ResultBase Logout(string sessionId);

        /// <summary>
        /// ClientWorker keeps the returned License only when the result reports success.
        /// </summary>
        [OperationContract]
        RequireLicenseResult RequireLicense(string sessionId, string productCode);

        /// <summary>
        /// Same flow as RequireLicense for a module code; ClientWorker caches the returned Module
        /// on success.
        /// </summary>
        [OperationContract]
        RequireModuleResult RequireModule(string sessionId, string moduleCode);

        /// <summary>Incremental counter about packet use.</summary>
        /// <param name="sessionId">Session identifier with which request has been sent</param>
        /// <param name="packetGuid">Packet identifier in which to increment the counter</param>
        [OperationContract]
        IncrementPacketResult IncrementPacket(string sessionId, Guid packetGuid);

        /// <summary>Incremental counter about packet use.</summary>
        /// <param name="sessionId">Session identifier with which request has been sent</param>
        /// <param name="code">Packet code in which to increment the counter</param>
        [OperationContract]
        IncrementPacketResult GetAndIncrementPacket(string sessionId, string code);

        /// <summary>Get packet which not at the risk.</summary>
        /// <param name="sessionId">Session identifier with which request has been sent</param>
        /// <param name="code">Packet code in which to increment the counter</param>
        [OperationContract]
        GetPacketResult GetPacket(string sessionId, string code);

        /// <summary>
        /// Takes no session, so ClientWorker.ValidateServer can compare versions before Connect.
        /// </summary>
        [OperationContract]
        VersionResult Version();
        
        /// <summary>Refreshes the timestamp of the request for the server to determine whether the session has expired or not</summary>
        /// <param name="sessionId">Session identifier with which request has been sent</param>
        [OperationContract]
        RequireLicenseResult Echo(string sessionId);
    }
}
