/*
 * Request carrying an email address for ICardProcessor.GetCardInfoByEmail.
 */
namespace HttpService.Contracts
{
    public class CardInfoByEmailRequest : Request
    {
        public string Email { get; set; }
    }
}
