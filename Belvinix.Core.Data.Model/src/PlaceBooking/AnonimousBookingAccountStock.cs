/*
 * An account stock linked to a parent account stock. It takes its category from the parent that
 * GetParent resolves and ignores any assigned category.
 */
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Объект, который обывают взаиморасчётом для бронирования активности/места без указания владельца
    /// </summary>
    [MapField("TargetAccountStockId", "Parent.Id")]
    public abstract class AnonimousBookingAccountStock : AccountStock, ISubCategoriedAccountStock
    {
        /// <summary>
        /// Взаиморасчет-родитель, подтвержденный бронированием
        /// </summary>
        [Association(ThisKey = "Parent.Id", OtherKey = "Id")]
        public abstract AccountStock Parent { get; set; }

        /// <summary>
        /// The category is always read from the resolved parent, and it is null when there is no
        /// parent.
        /// </summary>
        public override Category StockCategory
        {
            get
            {
                var parent = GetParent();
                if (parent != null)
                {
                    return parent.StockCategory;
                }

                return null;
            }

            // Assignments are discarded, so the category can't diverge from the parent's.
            set
            {
            }
        }

        /// <summary>
        /// Resolves the parent. Flagged uncommitted parents are returned as they are, and others
        /// are looked up by Id in Owner.AccountStocks, falling back to the referenced object.
        /// </summary>
        public AccountStock GetParent()
        {
            if (this.Parent == null)
            {
                return null;
            }

            // An IsNotCommitted parent skips the lookup by Id and is returned directly.
            if (this.Parent.IsNotCommitted)
            {
                return this.Parent;
            }

            // Fetch from DAO samples to provide level 1 cache
            return Owner.AccountStocks.Get<AccountStock>(this.Parent.Id) ?? this.Parent; 
        }
    }
}
