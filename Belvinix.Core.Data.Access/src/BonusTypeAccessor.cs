using System.ComponentModel;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Access
{
	/// <exclude />
	[Abstract]
    [ManuallyCreated]
	public abstract class BonusTypeAccessor : CategoryAccessorBase<BonusType, Category, BonusTypeAccessor>
	{
	}
}
