/*
 * Binds a lookup entry for a person and adds account details taken from the SuperAccount placed in
 * the entry's Tag: card presence and number, discount presence and type, and total money. Each
 * account property falls back to false, an empty string or zero when the Tag holds no
 * SuperAccount.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using System.Linq;
using Belvinix.Core.Data.Model.MoneyStocks;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="PersonalInfo"/>
    /// </summary>
    public class PersonalInfoLookupView : LookupInterfaceView<PersonalInfo>
    {
        private SuperAccount Owner
        {
            // The "as" cast gives null when Tag is missing or is not a SuperAccount, and every
            // account property below checks for that.
            get { return _lookupInterface.Tag as SuperAccount; }
        }

        public string ViewStringEx
        {
            // Folders show the entry's own ViewString, while people show their PersonalInfo name,
            // so a non-folder entry must hold a PersonalInfo.
            get { return _lookupInterface.IsFolder ? _lookupInterface.ViewString : InnerObject.Name; }
            set
            {
                // Writes reach the entry only for folders; assignments on person entries are
                // ignored.
                if (_lookupInterface.IsFolder)
                {
                    _lookupInterface.ViewString = value;
                }
            }
        }

        public bool HasCard
        {
            get { return Owner != null && Owner.FindFirst<Card>() != null; }
        }

        public string CardNumber
        {
            get
            {
                Card found = null;
                if (Owner != null)
                {
                    found = Owner.FindFirst<Card>();
                }
                return found == null ? string.Empty : found.Name;
            }
        }

        public bool HasDiscount
        {
            get { return Owner != null && Owner.FindFirst<Discount>() != null; }
        }

        public string Discount
        {
            get
            {
                Discount found = null;
                if (Owner != null)
                {
                    found = Owner.FindFirst<Discount>();
                }
                // Unlike DiscountCardLookupView, a missing discount gives an empty string here
                // rather than a resource text.
                return found == null ? string.Empty : found.DiscountType.Name;
            }
        }

        public decimal MoneyAmount
        {
            get
            {
                // Sums Amount over every Money stock on the account; for example, stocks of 100
                // and 50 give 150. An account with no Money stocks gives zero.
                if (Owner != null)
                    return Owner.AccountStocks.FindAll<Money>().Sum(a=>a.Amount);
                return decimal.Zero;
            }
        }


    }
}
