/*
 * Gives implementers a settable, editable list of paid-zone options.
 */
using BLToolkit.EditableObjects;

namespace Belvinix.Common.Misc
{
	public interface IZoneConfiguration
	{
		EditableList<PaidZoneOption> ListPaidZone { get; set; }
	}
}
