/*
 * Card lookup request, which ICardProcessor takes for both GetCardInfo and GetCardBitmap.
 */
namespace HttpService.Contracts
{
    public class CardInfoRequest : Request
    {
        public string Card { get; set; }
        public string Restoran { get; set; }
        public string Unit { get; set; }
        public bool IsTemplate { get; set; }
    }
}
