/*
 * Outcome of ICardProcessor.Transaction: a success flag, an integer id and error text.
 */
namespace HttpService.Contracts
{
    public class TransactionResult
    {
        public bool IsOk { get; set; }
        public int TranansactionId { get; set; }
        public string ErrorText { get; set; }
    }
}
