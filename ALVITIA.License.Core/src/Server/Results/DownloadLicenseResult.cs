/*
 * License server reply carrying the license file as raw bytes, alongside the inherited success
 * flag and message.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class DownloadLicenseResult : ResultBase
    {
        /// <summary>
        /// Файл лицензии
        /// </summary>
        [DataMember]
        public byte[] License { get; set; }
    }
}
