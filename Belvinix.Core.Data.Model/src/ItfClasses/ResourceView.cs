using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="Resource"/>.
    /// </summary>
    public class ResourceView : ResourceView<Resource>
    {
        
    }

    /// <summary>
    /// Обертка над LookupInterface для <see cref="Resource"/>.
    /// </summary>
    public class ResourceView<T> : TaggedListView<T> where T : Resource
    {
        /// <summary>
        /// One shared empty list is returned for every view that has no resource, so bindings never
        /// get null. Callers must not add items to it.
        /// </summary>
        private static StockList<AccountTag> _emptyTags = new StockList<AccountTag>();
        public StockList<AccountTag> Tags
        {
            // The cast to ResourceBase picks up the Tags member declared there.
            get { return InnerObject != null ? ((ResourceBase)InnerObject).Tags : _emptyTags; }
        }
    }
}
