namespace Belvinix.Core.Data.Model.ItfClasses.Base
{
	using Belvinix.Core.Data.Model.Base;
	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using Belvinix.Common.Misc.Extensions.System;
	using Properties;

	/// <summary>
	/// A concrete, non-generic lookup view bound to the base Stock type.
	/// </summary>
	public class SimpleLookupInterfaceView : LookupInterfaceView<Stock>
	{ }
}
