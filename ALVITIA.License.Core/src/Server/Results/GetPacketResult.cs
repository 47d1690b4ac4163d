/*
 * Result of GetPacket carrying a Packet; ClientWorker.GetPacket returns it unchanged.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    public class GetPacketResult: ResultBase
    {
        #region Constructor
        public GetPacketResult()
        {
        }
        /// <summary>
        /// Forwards the message to the ResultBase constructor.
        /// </summary>
        public GetPacketResult(string message) : base(message)
        {
        }
        #endregion

        #region Properties
        [DataMember]
        public Packet Packet { get; set; }
        #endregion
    }
}
