/*
 * Ten image placements numbered implicitly from 0, so Default is 0 and BottomRight is 9.
 */
namespace Belvinix.Core.Data.Model.Misc
{
	public enum ImageLocation
	{
		Default,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		TopCenter,
		TopLeft,
		TopRight,
		BottomCenter,
		BottomLeft,
		BottomRight
	}
}
