/*
 * Record that links a transaction processing rule to a super account and a master transaction at a
 * given time.
 */
using System;

namespace Belvinix.Core.Data.Model.SkiRules
{
    public class TransactionProcessingRuleLog
    {
        public DateTime Time { get; set; }

        public int TransactionProcessingRuleId { get; set; }

        public int SuperAccountId { get; set; }
        public int MasterTransactionId { get; set; }
    }
}
