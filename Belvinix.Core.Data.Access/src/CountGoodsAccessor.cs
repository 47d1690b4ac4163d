/*
 * Declares an abstract accessor for CountGood records stored as AccountStock; everything beyond
 * the protected constructor comes from the generic base class.
 */
using BLToolkit.Aspects;
using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;

namespace Belvinix.Core.Data.Access
{
	public abstract class CountGoodsAccessor : AccountStockAccessorBase<CountGood, AccountStock, CountGoodsAccessor>
	{
		protected CountGoodsAccessor() {}
	}
}
