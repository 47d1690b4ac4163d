/*
 * Holds the amounts of one transfer between organisation and client stock and derives the amounts
 * after it. Example: a return with AmountOrg 5, AmountClient 2 and AmountTransfer 1 gives
 * AmountOrgAfter 6 and AmountClientAfter 1.
 */
using System;
using System.Runtime.Serialization;

namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class TransferBase
    {
        [DataMember]
        public bool IsReturn { get; set; }
        [DataMember]
        public decimal AmountOrg { get; set; }
        [DataMember]
        public decimal AmountClient { get; set; }
        [DataMember]
        public decimal AmountTransfer { get; set; }
        [DataMember]
        public int IdOrgStock { get; set; }
        [DataMember]
        public int IdClientStock { get; set; }

        public bool IsFromOrg
        {
            get { return !IsReturn; }
        }

        public decimal AmountOrgAfter
        {
            get { return AmountOrg + (IsReturn ? AmountTransfer : -AmountTransfer); }
        }

        public decimal AmountClientAfter
        {
            get { return AmountClient + (IsReturn ? -AmountTransfer : AmountTransfer); }
        }
    }
}
