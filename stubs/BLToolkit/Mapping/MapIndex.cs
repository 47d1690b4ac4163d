// Stand-in for BLToolkit (not served by any registry): the names of the key members of a relation, written from its callers.
using System;

namespace BLToolkit.Mapping
{
	public class MapIndex
	{
		public MapIndex(params string[] names)
		{
			if (names == null || names.Length == 0)
				throw new ArgumentException("At least one field name is required.", "names");
			Fields = Array.ConvertAll(names, n => new Common.NameOrIndexParameter(n));
		}

		public Common.NameOrIndexParameter[] Fields { get; private set; }
	}
}
