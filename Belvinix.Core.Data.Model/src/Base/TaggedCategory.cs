/*
 * Base for categories that carry a Tag, stored as a TagId column through Tag.Id.
 */
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>Категория, помеченная тегом</summary>
    [MapField("TagId", "Tag.Id")]
    public abstract class TaggedCategory : Category, ITag
    {
        public abstract Tag Tag { get; set; }
    }
}
