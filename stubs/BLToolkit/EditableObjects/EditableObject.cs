// Stand-in for BLToolkit (not served by any registry): editable objects with change tracking, written from their callers.
// The class that TypeFactory builds for an abstract EditableObject implements its abstract properties; each setter
// reports a changed value to OnMemberChanged, which keeps the first (original) value for RejectChanges.
using System;
using System.Collections;
using System.Collections.Generic;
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

	/// <summary>A list that knows whether it or its items changed since the last AcceptChanges.</summary>
	[Serializable]
	public class EditableList<T> : List<T>, IEditable
	{
		[NonSerialized] List<T> _accepted = new List<T>();

		public EditableList()
		{
		}

		public EditableList(IEnumerable<T> collection) : base(collection)
		{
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
			Clear();
			AddRange(_accepted ?? new List<T>());
			foreach (var e in this.OfType<IEditable>())
				e.RejectChanges();
		}
	}
}
