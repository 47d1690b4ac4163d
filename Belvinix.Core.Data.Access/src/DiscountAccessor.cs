using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс DiscountAccessor.
	/// </summary>
	public abstract class DiscountAccessor : AccountStockAccessorBase<Discount, AccountStock, DiscountAccessor>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscountAccessor" /> class.
        /// </summary>
		protected DiscountAccessor()
		{
		}
	}
}
