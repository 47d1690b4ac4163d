/*
 * WCF contract for administering the license server: loading and downloading licenses, linking
 * modules to hosts, and listing or ending sessions. None of its calls take a session id.
 */
using System;
using System.ServiceModel;
using ALVITIA.License.Core.Server.Results;

namespace ALVITIA.License.Core.Server.Contracts
{
    /// <summary>
    /// Administrator session server operations
    /// </summary>
    [ServiceContract]
    public interface ISoftwareLicenseServerAdmin
    {
        /// <summary>
        /// Takes the whole license as raw bytes.
        /// </summary>
        [OperationContract]
        ResultBase LoadLicense(byte[] license);

        /// <summary>
        /// Returns the license identified by licenseGuid, the counterpart of LoadLicense.
        /// </summary>
        [OperationContract]
        DownloadLicenseResult DownloadLicense(Guid licenseGuid);

        /// <summary>
        /// Default module packet for all client with build on host license.
        /// </summary>
        [OperationContract]
        ResultBase LinkModule(Guid licenseGuid, Guid moduleGuid, string hostName);

        /// <summary>
        /// Reverses LinkModule for the same license, module and host combination.
        /// </summary>
        [OperationContract]
        ResultBase RemoveModuleLink(Guid licenseGuid, Guid moduleGuid, string hostName);

        [OperationContract]
        GetModuleLinksResult GetModuleLinks();

        [OperationContract]
        GetLicensesResult GetLicenses();

        /// <summary>
        /// Kills the session by id.
        /// </summary>
        [OperationContract]
        KillSessionResult KillSession(string sessionId);

        /// <summary>
        /// Remove old sessions
        /// </summary>
        [OperationContract]
        CleanSessionsResult CleanSessions();
        /// <summary>
        /// The same version call as the client contract, available to admin tools.
        /// </summary>
        [OperationContract]
        VersionResult Version();
        [OperationContract]
        GetSeesionsResult GetSeesions();

        [OperationContract]
        StatisticsResult GetStatistics();
    }
}
