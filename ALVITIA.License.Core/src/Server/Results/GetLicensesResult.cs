/*
 * Result of GetLicenses, adding an array of licenses to the common result fields.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class GetLicensesResult: ResultBase
    {
        [DataMember]
        public SoftwareLicense[] Licenses { get; set; }

        public GetLicensesResult()
        {
        }
    }
}
