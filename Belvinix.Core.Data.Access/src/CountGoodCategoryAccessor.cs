/*
 * Binds the generic category accessor base to CountGoodCategory and Category, adding no members of
 * its own.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.CountGoods;

namespace Belvinix.Core.Data.Access
{
    public abstract class CountGoodCategoryAccessor :
        CategoryAccessorBase<CountGoodCategory, Category, CountGoodCategoryAccessor>
    {
    }
}
