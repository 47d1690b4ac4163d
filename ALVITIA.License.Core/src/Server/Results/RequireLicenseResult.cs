/*
 * Result of a license request, carrying the license alongside the ResultBase fields.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class RequireLicenseResult : ResultBase
    {
        [DataMember]
        public SoftwareLicense License { get; set; }
    }
}
