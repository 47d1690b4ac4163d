/*
 * Result of GetModuleLinks, adding an array of module links to the common result fields.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class GetModuleLinksResult: ResultBase
    {
        [DataMember] 
        public ModuleLink[] Links { get; set; }

        public GetModuleLinksResult()
        {
        }
    }
}
