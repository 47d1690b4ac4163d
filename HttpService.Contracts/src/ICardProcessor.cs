/*
 * Card operations contract: lookups return CardInfo or a Bitmap, and Transaction submits a batch
 * of TransactionInfo records.
 */
using System.Drawing;

namespace HttpService.Contracts
{
    public interface ICardProcessor
    {
        CardInfo GetCardInfo(CardInfoRequest request);
        Bitmap GetCardBitmap(CardInfoRequest request);
        CardInfo GetCardInfoByEmail(CardInfoByEmailRequest request);
        TransactionResult Transaction(TransactionRequest request);
    }
}
