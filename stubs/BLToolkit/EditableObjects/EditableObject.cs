// Stand-in for BLToolkit (not served by any registry): editable objects with change tracking, written from their callers.
// The class that TypeFactory builds for an abstract EditableObject implements its abstract properties; each setter
// reports a changed value to OnMemberChanged, which keeps the first (original) value for RejectChanges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using BLToolkit.ComponentModel;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

namespace BLToolkit.EditableObjects
{
	public interface IEditable
	{
		void AcceptChanges();
		void RejectChanges();
		bool IsDirty { get; }
	}

	[Serializable]
	public abstract class EditableObject : IEditable, IEditableObject, INotifyPropertyChanged
	{
		[NonSerialized] Dictionary<string, object> _original = new Dictionary<string, object>();

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		[field: NonSerialized]
		public event ObjectEditEventHandler ObjectEdit;

		Dictionary<string, object> Original
		{
			get { return _original ?? (_original = new Dictionary<string, object>()); }
		}

		// the tracked members of the object: the abstract properties that TypeFactory implemented
		PropertyInfo[] TrackedMembers
		{
			get { return TypeFactory.GetImplementedProperties(GetType()); }
		}

		/// <summary>Whether a member or an editable object or list held by one was changed since the last AcceptChanges.</summary>
		public virtual bool IsDirty
		{
			get
			{
				if (Original.Count > 0)
					return true;
				foreach (var p in TrackedMembers)
				{
					var e = p.GetValue(this, null) as IEditable;
					if (e != null && e != (object)this && e.IsDirty)
						return true;
				}
				return false;
			}
		}

		/// <summary>Takes the current value of one member as its original value.</summary>
		public void AcceptMemberChanges(string memberName)
		{
			Original.Remove(memberName);
		}

		public bool IsDirtyMember(string memberName)
		{
			return Original.ContainsKey(memberName);
		}

		public virtual void AcceptChanges()
		{
			Original.Clear();
			foreach (var p in TrackedMembers)
			{
				var e = p.GetValue(this, null) as IEditable;
				if (e != null && e != (object)this)
					e.AcceptChanges();
			}
		}

		public virtual void RejectChanges()
		{
			foreach (var pair in Original.ToList())
				GetType().GetProperty(pair.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(this, pair.Value, null);
			Original.Clear();
			foreach (var p in TrackedMembers)
			{
				var e = p.GetValue(this, null) as IEditable;
				if (e != null && e != (object)this)
					e.RejectChanges();
			}
		}

		/// <summary>Called by the generated setters after a member took a new value.</summary>
		protected internal virtual void OnMemberChanged(string memberName, object oldValue)
		{
			object orig;
			if (!Original.TryGetValue(memberName, out orig))
				Original.Add(memberName, oldValue);
			else if (Equals(orig, GetType().GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(this, null)))
				Original.Remove(memberName);
			OnPropertyChanged(memberName);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var h = PropertyChanged;
			if (h != null)
				h(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnObjectEdit(ObjectEditType editType)
		{
			var h = ObjectEdit;
			if (h != null)
				h(this, new ObjectEditEventArgs(editType));
		}

		void IEditableObject.BeginEdit()
		{
			OnObjectEdit(ObjectEditType.Begin);
		}

		void IEditableObject.CancelEdit()
		{
			RejectChanges();
			OnObjectEdit(ObjectEditType.Cancel);
		}

		/// <summary>The end of an edit (a committed row of a grid): Change when the object was changed, End otherwise.</summary>
		void IEditableObject.EndEdit()
		{
			OnObjectEdit(IsDirty ? ObjectEditType.Change : ObjectEditType.End);
		}
	}

	[Serializable]
	public abstract class EditableObject<T> : EditableObject where T : EditableObject<T>
	{
		public static T CreateInstance()
		{
			return TypeAccessor<T>.CreateInstance();
		}
	}

	/// <summary>A list that tells of its changes and knows whether it or its items changed since the last AcceptChanges.</summary>
	[Serializable]
	public class EditableList<T> : Collection<T>, IEditable, INotifyCollectionChanged
	{
		[NonSerialized] List<T> _accepted = new List<T>();

		[field: NonSerialized]
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		[field: NonSerialized]
		public event ListChangedEventHandler ListChanged;

		public EditableList()
		{
		}

		public EditableList(IEnumerable<T> collection)
		{
			AddRange(collection);
		}

		public void AddRange(IEnumerable<T> collection)
		{
			foreach (var item in collection)
				Add(item);
		}

		public void ForEach(Action<T> action)
		{
			foreach (var item in this.ToList())
				action(item);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index), ListChangedType.ItemAdded, index);
		}

		protected override void RemoveItem(int index)
		{
			var item = this[index];
			base.RemoveItem(index);
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index), ListChangedType.ItemDeleted, index);
		}

		protected override void SetItem(int index, T item)
		{
			var old = this[index];
			base.SetItem(index, item);
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index), ListChangedType.ItemChanged, index);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), ListChangedType.Reset, -1);
		}

		void OnChanged(NotifyCollectionChangedEventArgs args, ListChangedType type, int index)
		{
			var cc = CollectionChanged;
			if (cc != null)
				cc(this, args);
			var lc = ListChanged;
			if (lc != null)
				lc(this, new ListChangedEventArgs(type, index));
		}

		public bool IsDirty
		{
			get
			{
				var accepted = _accepted ?? new List<T>();
				return Count != accepted.Count || this.Where((item, i) => !ReferenceEquals(item, accepted[i])).Any()
					|| this.OfType<IEditable>().Any(e => e.IsDirty);
			}
		}

		public void AcceptChanges()
		{
			foreach (var e in this.OfType<IEditable>())
				e.AcceptChanges();
			_accepted = new List<T>(this);
		}

		public void RejectChanges()
		{
			var accepted = _accepted ?? new List<T>();
			Clear();
			AddRange(accepted);
			foreach (var e in this.OfType<IEditable>())
				e.RejectChanges();
		}
	}
}
