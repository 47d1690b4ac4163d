using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	/// <exclude />
	[Abstract]
	[ManuallyCreated]
	public abstract class BonusAccessor : AccountStockAccessorBase<Bonus,AccountStock, BonusAccessor>
	{
	}
}
