// Stand-in for the licence server (the product's WCF licence service, which can't be had here).
// It serves ISoftwareLicenseServer over net.tcp (NetTcpBinding, SecurityMode.None), as LicenseServerClient expects,
// and refuses every request: each result has Success = false and says why; it never hands out a licence.
// Start: mono LicenseServer.exe [net.tcp://localhost:8765/License]
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

using ALVITIA.License.Core.Server.Contracts;
using ALVITIA.License.Core.Server.Results;

namespace LicenseServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RefusingLicenseServer : ISoftwareLicenseServer
    {
        public const string RefusalMessage = "Сервер лицензий (заглушка) отказывает: лицензий нет.";

        static R Refuse<R>() where R : ResultBase, new()
        {
            return new R { Success = false, Message = RefusalMessage };
        }

        public LoginResult Login(string hostName) { return Refuse<LoginResult>(); }
        public ResultBase Logout(string sessionId) { return Refuse<ResultBase>(); }
        public RequireLicenseResult RequireLicense(string sessionId, string productCode) { return Refuse<RequireLicenseResult>(); }
        public RequireModuleResult RequireModule(string sessionId, string moduleCode) { return Refuse<RequireModuleResult>(); }
        public IncrementPacketResult IncrementPacket(string sessionId, Guid packetGuid) { return Refuse<IncrementPacketResult>(); }
        public IncrementPacketResult GetAndIncrementPacket(string sessionId, string code) { return Refuse<IncrementPacketResult>(); }
        public GetPacketResult GetPacket(string sessionId, string code) { return Refuse<GetPacketResult>(); }
        public VersionResult Version() { return Refuse<VersionResult>(); }
        public RequireLicenseResult Echo(string sessionId) { return Refuse<RequireLicenseResult>(); }

        /// <summary>Hosts the refusing server at a net.tcp address until the host is closed.</summary>
        public static ServiceHost Start(string address)
        {
            var host = new ServiceHost(new RefusingLicenseServer());
            // One connection at a time. When Mono's net.tcp listener takes a connection it compares its address with those of
            // the connections it still holds; one being closed has lost its socket already, the comparison throws and the new
            // connection is dropped unserved (its client waits for ever for the reply to its preamble). The client opens a
            // connection per call, the next as soon as the last is closed; with one session the listener takes the next
            // connection only once the last one is closed on its side too.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1 });
            host.AddServiceEndpoint(typeof(ISoftwareLicenseServer), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "net.tcp://localhost:8765/License";
            using (var host = Start(address))
            {
                Console.WriteLine("Licence server stand-in (refuses every request) at {0}. Enter stops it.", address);
                Console.ReadLine();
                host.Close();
            }
        }
    }
}
