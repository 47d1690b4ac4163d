// Stand-in for the licence server (the product's WCF licence service, which can't be had here).
// It serves ISoftwareLicenseServer over net.tcp (NetTcpBinding, SecurityMode.None), as LicenseServerClient expects,
// and refuses every request: each result has Success = false and says why; it never hands out a licence.
// Start: mono LicenseServer.exe [net.tcp://localhost:8765/License]
using System;
using System.ServiceModel;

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
