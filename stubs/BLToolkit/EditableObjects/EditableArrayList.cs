// Stand-in for BLToolkit (not served by any registry): an ArrayList that keeps the items added (NewItems) and removed
// (DelItems) since the last AcceptChanges, and an editable value; written from their callers.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BLToolkit.EditableObjects
{
	[Serializable]
	public partial class EditableArrayList : ArrayList, IEditable, INotifyCollectionChanged
	{
		[NonSerialized] ArrayList _newItems = new ArrayList();
		[NonSerialized] ArrayList _delItems = new ArrayList();

		[field: NonSerialized]
		public event ListChangedEventHandler ListChanged;

		[field: NonSerialized]
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public EditableArrayList() : this(typeof(object)) { }
		public EditableArrayList(Type itemType) : this(itemType, true) { }
		public EditableArrayList(Type itemType, int capacity) : this(itemType, capacity, true) { }
		public EditableArrayList(Type itemType, ICollection c) : this(itemType, c, true) { }

		public EditableArrayList(Type itemType, bool trackChanges)
		{
			ItemType     = itemType;
			TrackChanges = trackChanges;
			NotifyChanges = true;
		}

		public EditableArrayList(Type itemType, int capacity, bool trackChanges) : base(capacity)
		{
			ItemType     = itemType;
			TrackChanges = trackChanges;
			NotifyChanges = true;
		}

		public EditableArrayList(Type itemType, ICollection c, bool trackChanges) : this(itemType, trackChanges)
		{
			AddRange(c);
		}

		public EditableArrayList(EditableArrayList list, bool trackChanges) : this(list.ItemType, list, trackChanges)
		{
		}

		public Type ItemType      { get; private set; }
		public bool TrackChanges  { get; set; }
		/// <summary>Whether ListChanged and CollectionChanged are raised.</summary>
		public bool NotifyChanges { get; set; }

		public ArrayList NewItems { get { return _newItems ?? (_newItems = new ArrayList()); } }
		public ArrayList DelItems { get { return _delItems ?? (_delItems = new ArrayList()); } }

		public virtual bool IsDirty
		{
			get { return NewItems.Count > 0 || DelItems.Count > 0 || this.OfType<IEditable>().Any(e => e.IsDirty); }
		}

		public virtual void AcceptChanges()
		{
			foreach (var e in this.OfType<IEditable>())
				e.AcceptChanges();
			NewItems.Clear();
			DelItems.Clear();
		}

		public virtual void RejectChanges()
		{
			foreach (var o in NewItems.ToArray())
				base.Remove(o);
			foreach (var o in DelItems.ToArray())
				base.Add(o);
			NewItems.Clear();
			DelItems.Clear();
			foreach (var e in this.OfType<IEditable>())
				e.RejectChanges();
			OnListChanged(ListChangedType.Reset, -1);
		}

		/// <summary>Called for each item added.</summary>
		protected virtual void OnAdd(object value)
		{
			if (TrackChanges)
			{
				if (DelItems.Contains(value))
					DelItems.Remove(value);
				else
					NewItems.Add(value);
			}
		}

		/// <summary>Called for each item removed.</summary>
		protected virtual void OnRemove(object value)
		{
			if (TrackChanges)
			{
				if (NewItems.Contains(value))
					NewItems.Remove(value);
				else
					DelItems.Add(value);
			}
		}

		public override int Add(object value)
		{
			var index = base.Add(value);
			OnAdd(value);
			OnListChanged(ListChangedType.ItemAdded, index);
			return index;
		}

		public override void AddRange(ICollection c)
		{
			foreach (var o in c)
				Add(o);
		}

		public override void Insert(int index, object value)
		{
			base.Insert(index, value);
			OnAdd(value);
			OnListChanged(ListChangedType.ItemAdded, index);
		}

		public override void Remove(object value)
		{
			var index = IndexOf(value);
			if (index >= 0)
				RemoveAt(index);
		}

		public override void RemoveAt(int index)
		{
			var value = this[index];
			base.RemoveAt(index);
			OnRemove(value);
			OnListChanged(ListChangedType.ItemDeleted, index);
		}

		public override void Clear()
		{
			foreach (var o in ToArray())
				OnRemove(o);
			base.Clear();
			OnListChanged(ListChangedType.Reset, -1);
		}

		/// <summary>Sorts by the values of the named members.</summary>
		public void Sort(ListSortDirection direction, params string[] memberNames)
		{
			var props = memberNames.Select(n => ItemType.GetProperty(n)).ToArray();
			Comparison<object> cmp = (a, b) =>
			{
				foreach (var p in props)
				{
					var r = Comparer.Default.Compare(p.GetValue(a, null), p.GetValue(b, null));
					if (r != 0)
						return direction == ListSortDirection.Ascending ? r : -r;
				}
				return 0;
			};
			var sorted = ToArray().ToList();
			sorted.Sort(cmp);
			for (var i = 0; i < sorted.Count; i++)
				base[i] = sorted[i];
			OnListChanged(ListChangedType.Reset, -1);
		}

		protected virtual void OnListChanged(ListChangedType listChangedType, int index)
		{
			if (!NotifyChanges)
				return;
			var lc = ListChanged;
			if (lc != null)
				lc(this, new ListChangedEventArgs(listChangedType, index));
			var cc = CollectionChanged;
			if (cc != null)
				cc(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}

	/// <summary>A value that remembers its original for RejectChanges.</summary>
	[Serializable]
	public struct EditableValue<T> : IEditable
	{
		T _original;
		T _current;

		public EditableValue(T value)
		{
			_original = value;
			_current  = value;
		}

		public T Value
		{
			get { return _current; }
			set { _current = value; }
		}

		public bool IsDirty
		{
			get { return !Equals(_current, _original); }
		}

		public void AcceptChanges()
		{
			_original = _current;
		}

		public void RejectChanges()
		{
			_current = _original;
		}
	}
}
