/*
 * Accessor for ResourceTime that declares nothing of its own; all its behavior comes from the
 * AccountStock-based base.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Resources;
using BLToolkit.Data;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access
{
    public abstract class ResourceTimeAccessor : AccountStockAccessorBase<ResourceTime, AccountStock, ResourceTimeAccessor>
    {
    }
}
