/*
 * Declares an abstract, member-less accessor for AbonementTypeStock records, reusing
 * AccountStockAccessorBase with AccountStock.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
    public abstract class AbonementTypeStockAccessor : AccountStockAccessorBase<AbonementTypeStock, AccountStock, AbonementTypeStockAccessor>
    {
    }
}
