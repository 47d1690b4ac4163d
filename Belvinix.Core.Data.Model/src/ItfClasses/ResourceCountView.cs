/*
 * Shows a ResourceCount entry together with its owning account's card code, the owner's personal
 * name and the count's tags. Each property falls back to an empty string or a shared empty tag
 * list when there is no inner object.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="ResourceCount"/>.
    /// </summary>
    public class ResourceCountView : TaggedListView<ResourceCount>
    {
        public string Card
        {
            get
            {
                if (InnerObject == null)
                {
                    return string.Empty;
                }
                // Assumes InnerObject.Owner is set and returns the card's Code rather than its
                // Name.
                Card found = InnerObject.Owner.FindFirst<Card>();
                return found == null ? string.Empty : found.Code;
            }
        }

        public string PersonalName
        {
            get
            {
                if (InnerObject == null)
                {
                    return string.Empty;
                }
                // Empty when the owner has no PersonalInfo.
                PersonalInfo found = InnerObject.Owner.PersonalInfo;
                return found == null ? string.Empty : found.Name;
            }
        }

        /// <summary>
        /// Every instance without an inner object returns this one static list, so anything added
        /// to it would appear in all of them.
        /// </summary>
        private static StockList<AccountTag> _emptyTags = new StockList<AccountTag>();
        public StockList<AccountTag> Tags
        {
            get { return InnerObject != null ? InnerObject.Tags : _emptyTags; }
        }
    }
}
