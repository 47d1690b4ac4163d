/*
 * Card operation kinds; the card return path passes Return.
 */
namespace Belvinix.Core.Goods
{
    public enum CardOperation
    {
        GiveOut,

        Return,

        Sell
    }
}
