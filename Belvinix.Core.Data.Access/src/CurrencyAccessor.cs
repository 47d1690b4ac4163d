/*
 * Binds the generic category accessor base to Currency and Category, adding no members of its own.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;

namespace Belvinix.Core.Data.Access
{
    public abstract class CurrencyAccessor :
        CategoryAccessorBase<Currency, Category, CurrencyAccessor>
    {
    }
}
