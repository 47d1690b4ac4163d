/*
 * Typed WCF proxy for the administrative contract: it connects over net.tcp with security mode
 * None and forwards each call unchanged to the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ALVITIA.License.Core.Server.Results;
using ALVITIA.License.Core.Server.Contracts;

namespace ALVITIA.License.Core.Client
{
    /// <summary>
    /// Unlike LicenseServerClient it is not sealed and has no Execute-style wrapper, so
    /// communication exceptions reach the caller directly.
    /// </summary>
    public class LicenseServerAdminClient : ClientBase<ISoftwareLicenseServerAdmin>, ISoftwareLicenseServerAdmin
    {
        /// <summary>
        /// The binding and endpoint are built in code, so the address must be a net.tcp URI and no
        /// configuration endpoint is used.
        /// </summary>
        public LicenseServerAdminClient(string address) :
            base(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address))
        {
        }
        /// <summary>
        /// Sends the license as the raw byte array it is given.
        /// </summary>
        public ResultBase LoadLicense(byte[] license)
        {
            return Channel.LoadLicense(license);
        }
        public DownloadLicenseResult DownloadLicense(Guid licenseGuid)
        {
            return Channel.DownloadLicense(licenseGuid);
        }
        public ResultBase LinkModule(Guid licenseGuid, Guid moduleGuid, string hostName)
        {
            return Channel.LinkModule(licenseGuid, moduleGuid, hostName);
        }
        public ResultBase RemoveModuleLink(Guid licenseGuid, Guid moduleGuid, string hostName)
        {
            return Channel.RemoveModuleLink(licenseGuid, moduleGuid, hostName);
        }
        public GetModuleLinksResult GetModuleLinks()
        {
            return Channel.GetModuleLinks();
        }
        public GetLicensesResult GetLicenses()
        {
            return Channel.GetLicenses();
        }
        public CleanSessionsResult CleanSessions()
        {
            return Channel.CleanSessions();
        }
        public VersionResult Version()
        {
            return Channel.Version();
        }
        public GetSeesionsResult GetSeesions()
        {
            return Channel.GetSeesions();
        }
        /// <summary>
        /// Takes a session id of the kind LoginResult returns to clients.
        /// </summary>
        public KillSessionResult KillSession(string sessionId)
        {
            return Channel.KillSession(sessionId);
        }
        public StatisticsResult GetStatistics()
        {
            return Channel.GetStatistics();
        }
    }
}
