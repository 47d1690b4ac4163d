/*
 * Result that bundles the statistics entries with the start time and uptime value reported
 * alongside them.
 */
using System;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    [Serializable]
    public class StatisticsResult : ResultBase
    {
        [DataMember]
        public StatisticsEntry[] Data { get; set; }
        
        [DataMember]
        public DateTime StartTime { get; set; }
        
        [DataMember]
        public int Uptime { get; set; }
    }
}
