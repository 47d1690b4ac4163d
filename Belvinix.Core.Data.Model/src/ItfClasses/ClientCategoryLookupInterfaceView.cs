/*
 * Binds lookup entries whose stock is a ClientCategory, using the generic view unchanged.
 */
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    public class ClientCategoryLookupInterfaceView : LookupInterfaceView<ClientCategory>
    {
    }
}
