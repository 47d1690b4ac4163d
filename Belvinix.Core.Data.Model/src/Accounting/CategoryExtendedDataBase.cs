/*
 * Base for category extended data, editable through EditableObject; Desctiption defaults to empty,
 * is excluded from XML and discards assignments.
 */
using System.Xml.Serialization;

using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Accounting
{
    using Belvinix.Core.Data.Model.Resources;

    using Properties;

    [XmlType(AnonymousType = true)]
    public abstract class CategoryExtendedDataBase : EditableObject<CategoryExtendedDataBase>
    {
        [XmlIgnore]
        public virtual string Desctiption { get { return string.Empty; } set {  } }
    }
}
