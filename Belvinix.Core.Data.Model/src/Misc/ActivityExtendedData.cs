/*
 * Abstract editable base for extra activity data with no members of its own, marked as an
 * anonymous XML type and carrying XmlIncludeAbstract for LocaleEntry.
 */
using System.Windows.Forms;

using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.ItfClasses.Base;



using BLToolkit.EditableObjects;
using BLToolkit.Reflection;

using System.Xml.Serialization;


namespace Belvinix.Core.Data.Model.Misc
{
    [XmlType ( AnonymousType = true)]
    [XmlIncludeAbstract ( typeof ( LocaleEntry ) )]
    public abstract class ActivityExtendedData: EditableObject<ActivityExtendedData>
    {
        protected ActivityExtendedData ( )
        {

        }
    }
}
