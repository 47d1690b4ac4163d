// Stand-in for BLToolkit (not served by any registry): a value made of several values, equal when all of them are
// equal (used for hash codes and keys); written from its callers.
using System.Linq;

namespace BLToolkit.Common
{
	public class CompoundValue
	{
		readonly object[] _values;

		public CompoundValue(params object[] values)
		{
			_values = values ?? new object[0];
		}

		public override bool Equals(object obj)
		{
			var other = obj as CompoundValue;
			return other != null && _values.SequenceEqual(other._values);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return _values.Aggregate(17, (h, v) => h * 31 + (v == null ? 0 : v.GetHashCode()));
			}
		}
	}
}
