// Stand-in for BLToolkit (not served by any registry): value conversions, written from their callers.
using System.Globalization;

namespace BLToolkit.Common
{
	public static class Convert
	{
		/// <summary>An integer from a number, an enum value or a numeric string.</summary>
		public static int ToInt32(object value)
		{
			return value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}
	}
}
