/*
 * Shows, for a lookup entry holding a SuperAccount, whether the account has a card and a discount,
 * the card's name, and the discount's type name and own name.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    public class DiscountCardLookupView : LookupInterfaceView<SuperAccount>
    {
        public virtual bool HasCard
        {
            get { return InnerObject != null && InnerObject.FindFirst<Card>() != null; }
        }

        public virtual string CardNumber
        {
            // Empty string when there is no account or no card.
            get { return HasCard ? InnerObject.FindFirst<Card>().Name : string.Empty; }
        }

        public virtual bool HasDiscount
        {
            get { return InnerObject != null && InnerObject.FindFirst<Discount>() != null; }
        }

        public virtual string Discount
        {
            // With no discount, this property and DiscountViewString fall back to the same
            // localized resource string instead of an empty one.
            get { return HasDiscount ? InnerObject.FindFirst<Discount>().DiscountType.Name : Properties.Resources.DiscountCardLookupView_Discount_NorSet; }
        }

        public virtual string DiscountViewString
        {
            // Returns the discount's own name, while Discount returns the name of its
            // DiscountType.
            get { return HasDiscount ? InnerObject.FindFirst<Discount>().Name : Properties.Resources.DiscountCardLookupView_Discount_NorSet; }
        }
    }
}
