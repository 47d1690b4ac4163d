/*
 * Batch of TransactionInfo records for ICardProcessor.Transaction.
 */
using System.Collections.Generic;

namespace HttpService.Contracts
{
    public class TransactionRequest : Request
    {
        public TransactionRequest()
        {
            // Starts empty so callers can add items without a null check.
            Transactions = new List<TransactionInfo>();
        }

        public List<TransactionInfo> Transactions { get; set; }
    }
}
