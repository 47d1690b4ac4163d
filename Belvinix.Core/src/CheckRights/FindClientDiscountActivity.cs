/*
 * Looks up a client's first Discount stock and returns null for a null account. The two-out
 * overload also yields that discount's type, or null when no discount was found, without
 * dereferencing null.
 */
namespace Belvinix.Core.CheckRights
{
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Discounts;

    public static class FindClientDiscountActivity
    {
        public static void Find(SuperAccount client, out Discount discount, out DiscountType discountTypeSafe)
        {
            discount = Find(client);
            discountTypeSafe = discount == null ? null : discount.DiscountType;
        }

        public static Discount Find(SuperAccount superAccount)
        {
            if (superAccount != null)
            {
                return superAccount.FindFirst<Discount>();
            }

            return null;
        }
    }
}
