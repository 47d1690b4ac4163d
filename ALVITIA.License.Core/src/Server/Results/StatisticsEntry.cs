/*
 * Per-method call statistics: the number of calls and errors, the last error text and an average
 * duration, all as plain serializable fields.
 */
using System;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    [DataContract]
    [Serializable]
    public class StatisticsEntry
    {
        [DataMember]
        public string MethodName { get; set; }
        [DataMember]
        public int CallCount { get; set; }
        [DataMember]
        public int ErrorCount { get; set; }
        [DataMember]
        public string LastError { get; set; }
        [DataMember]
        public int AverageDuration { get; set; }
    }
}
