/*
 * Discount assignment modes; both deposit sale paths pass Explicit.
 */
namespace Belvinix.Core.Goods
{
    public enum DiscountAssignType
    {
        Explicit,

        Implicit
    }
}
