/*
 * Reply to a packet increment that carries only the inherited success flag and message.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class IncrementPacketResult : ResultBase
    {
    }
}
