/*
 * Discounts are account stocks whose category is a DiscountType held in the base StockCategory
 * slot. A new discount gets a fresh type and accepts changes; the display name is derived from the
 * type's name and cannot be set.
 */
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Model.Discounts
{
	// ReSharper disable once InconsistentNaming
	public abstract class Discount : Base.AccountStock 
	{
		protected Discount()
		{
		    DiscountType = TypeAccessor<DiscountType>.CreateInstance();
		    AcceptChanges();
		}

        public DiscountType DiscountType
        {
            get { return (DiscountType)StockCategory; }
            set { StockCategory = value; }
        }

		[MapIgnore]
		public override string Name
		{
			get { return UserFriendly(DiscountType.Name); }
			set {}
		}
	}


}
