/*
 * Serializable reply to a module request: constructors hand the success flag and message to
 * ResultBase, and Module holds the returned module.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class RequireModuleResult : ResultBase
    {
        public RequireModuleResult()
        {
        }

        public RequireModuleResult(string message) : base(message)
        {
        }

        public RequireModuleResult(bool success, string message) : base(success, message)
        {
        }

        /// <summary>
        /// Marked DataMember so the data contract serializer includes the module.
        /// </summary>
        [DataMember]
        public Module Module { get; set; }

    }


}
