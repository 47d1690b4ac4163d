// Stand-in for BLToolkit (not served by any registry): the items of an EditableList<T> added (NewItems) and removed
// (DelItems) since the last AcceptChanges, and RemoveAll; written from their callers (006 accessors).
using System;
using System.Collections;
using System.Linq;

namespace BLToolkit.EditableObjects
{
	public partial class EditableList<T>
	{
		public ArrayList NewItems
		{
			get { return new ArrayList(this.Where(i => !(_accepted ?? new System.Collections.Generic.List<T>()).Contains(i)).ToList()); }
		}

		public ArrayList DelItems
		{
			get { return new ArrayList((_accepted ?? new System.Collections.Generic.List<T>()).Where(i => !Contains(i)).ToList()); }
		}

		public int RemoveAll(Predicate<T> match)
		{
			var items = this.Where(i => match(i)).ToList();
			foreach (var i in items)
				Remove(i);
			return items.Count;
		}
	}
}
