/*
 * Ties a module to its license and a host name; the name properties fall back to Code when Name is
 * null, and all three read through License or Module, so both must be set.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class ModuleLink
    {
        [DataMember]
        public SoftwareLicense License { get; set; }

        [DataMember]
        public Module Module { get; set; }

        [DataMember]
        public string HostName { get; set; }

        public string ProductName
        {
            get { return License.Product.Name ?? License.Product.Code; }
        }

        public string ModuleName
        {
            get { return Module.Name ?? Module.Code; }
        }

        public string ModuleDescription
        {
            get { return Module.Description; }
        }
    }
}
