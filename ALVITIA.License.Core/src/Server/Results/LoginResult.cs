/*
 * Result of Login; ClientWorker stores its SessionId only when Success is set.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class LoginResult: ResultBase
    {
        [DataMember]
        public string SessionId { get; set; }
        public LoginResult()
        {
        }
    }
}
