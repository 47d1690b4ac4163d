/*
 * Result of GetSeesions with an array of SessionInfo, marked both Serializable and DataContract.
 */
using System;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [Serializable]
    [DataContract]
    public class GetSeesionsResult: ResultBase
    {
        [DataMember]
        public SessionInfo[] Sessions { get; set; }

        public GetSeesionsResult()
        {
        }
    }
}
