/*
 * Typed WCF proxy for the client contract over net.tcp with security mode None; each method
 * forwards its arguments unchanged to the channel and returns the server's result.
 */
using ALVITIA.License.Core.Server.Contracts;
using ALVITIA.License.Core.Server.Results;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ALVITIA.License.Core.Client
{
    /// <summary>
    /// ClientWorker creates one per operation through GetClient and disposes it after that call, so
    /// an instance holds no session state; the session id travels as an argument.
    /// </summary>
    public sealed class LicenseServerClient : ClientBase<ISoftwareLicenseServer>, ISoftwareLicenseServer
    {
        /// <summary>
        /// The binding and address are built in code, so the address must be a net.tcp URI.
        /// </summary>
        public LicenseServerClient(string address) :
            base(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address))
        {
        }
        public LoginResult Login(string hostName)
        {
            return Channel.Login(hostName);
        }
        public ResultBase Logout(string sessionId)
        {
            return Channel.Logout(sessionId);
        }
        public RequireLicenseResult RequireLicense(string sessionId, string productCode)
        {
            return Channel.RequireLicense(sessionId, productCode);
        }
        public RequireModuleResult RequireModule(string sessionId, string moduleCode)
        {
            return Channel.RequireModule(sessionId, moduleCode);
        }
        public IncrementPacketResult IncrementPacket(string sessionId, Guid packetGuid)
        {
            return Channel.IncrementPacket(sessionId, packetGuid);
        }
        public IncrementPacketResult GetAndIncrementPacket(string sessionId, string code)
        {
            return Channel.GetAndIncrementPacket(sessionId, code);
        }
        public VersionResult Version()
        {
            return Channel.Version();
        }
        /// <summary>
        /// ClientWorker calls this from its echo timer to keep the session alive.
        /// </summary>
        public RequireLicenseResult Echo(string sessionId)
        {
            return Channel.Echo(sessionId);
        }
        public GetPacketResult GetPacket(string sessionId, string code)
        {
            return Channel.GetPacket(sessionId, code);
        }
    }
}
