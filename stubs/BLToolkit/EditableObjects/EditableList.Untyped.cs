// Stand-in for BLToolkit (not served by any registry): the untyped Add and the OnAdd hook of EditableList<T>, which
// derived lists override (written from their callers).
namespace BLToolkit.EditableObjects
{
	public partial class EditableList<T>
	{
		/// <summary>BLToolkit's EditableList is an ArrayList: the list seen as one (changes go into this list).</summary>
		public static explicit operator System.Collections.ArrayList(EditableList<T> list)
		{
			return System.Collections.ArrayList.Adapter(list);
		}

		/// <summary>Adds an item given as object (a derived list may convert it first).</summary>
		public virtual int Add(object value)
		{
			base.Add((T)value);
			return Count - 1;
		}

		/// <summary>The first item that matches, or the default when none does.</summary>
		public T Find(System.Predicate<T> match)
		{
			foreach (T item in this)
				if (match(item))
					return item;
			return default(T);
		}

		public T[] ToArray()
		{
			var array = new T[Count];
			CopyTo(array, 0);
			return array;
		}

		/// <summary>Called for each item added to the list.</summary>
		protected virtual void OnAdd(object value)
		{
		}
	}
}
