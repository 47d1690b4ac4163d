/*
 * Result of CleanSessions, adding an integer Count to the common success and message fields.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class CleanSessionsResult: ResultBase
    {
        [DataMember]
        public int Count { get; set; }

        public CleanSessionsResult()
        {
        }
    }
}
