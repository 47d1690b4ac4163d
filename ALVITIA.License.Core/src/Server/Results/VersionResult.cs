/*
 * Result pairing a client version with a server version, both as System.Version values.
 */
using System;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class VersionResult : ResultBase
    {
        [DataMember]
        public Version ClientVersion { get; set; }
        
        [DataMember]
        public Version ServerVersion { get; set; }
    }
}
