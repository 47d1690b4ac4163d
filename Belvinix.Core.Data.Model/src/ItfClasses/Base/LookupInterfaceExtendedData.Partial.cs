/*
 * Extra lookup-item data stored as XML. It holds the localized names that
 * GetLocaleOrDefaultViewString reads.
 */
namespace Belvinix.Core.Data.Model.ItfClasses.Base
{
	using System.Xml.Serialization;
	using BLToolkit.EditableObjects;
	using BLToolkit.Reflection;
	using BLToolkit.Validation;
	using Properties;

	[XmlType(AnonymousType = true)]
	[XmlIncludeAbstract(typeof(LocaleEntry))] // LocaleEntry должен быть первым!
	public abstract class LookupInterfaceExtendedData : EditableObject<LookupInterfaceExtendedData>
	{
		public abstract LocaleTextList Names { get; set; }
	}
}
