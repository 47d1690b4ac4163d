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

		/// <summary>Adds the items; without trackChanges they count as unchanged (not in NewItems).</summary>
		public void AddRange(System.Collections.Generic.IEnumerable<T> collection, bool trackChanges)
		{
			var items = collection.ToList();
			AddRange(items);
			if (!trackChanges)
				(_accepted ?? (_accepted = new System.Collections.Generic.List<T>())).AddRange(items);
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
