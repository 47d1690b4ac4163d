// Stand-in for BLToolkit (not served by any registry): the list binder and edit events, written from their callers.
using System;
using System.Collections;
using System.ComponentModel;

namespace BLToolkit.ComponentModel
{
	public enum ObjectEditType
	{
		Begin,
		End,
		Cancel,
		/// <summary>An edit that changed the object has ended.</summary>
		Change,
	}

	public class ObjectEditEventArgs : EventArgs
	{
		public ObjectEditEventArgs(ObjectEditType editType)
		{
			EditType = editType;
		}

		public ObjectEditType EditType { get; private set; }
	}

	public delegate void ObjectEditEventHandler(object sender, ObjectEditEventArgs args);

	/// <summary>A component that holds a list for data binding and passes on the list's changes.</summary>
	public class ObjectBinder : Component
	{
		IList _list;

		public IList List
		{
			get { return _list; }
			set
			{
				var old = _list as IBindingList;
				if (old != null)
					old.ListChanged -= ListChangedHandler;
				_list = value;
				var bl = _list as IBindingList;
				if (bl != null)
					bl.ListChanged += ListChangedHandler;
				OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		void ListChangedHandler(object sender, ListChangedEventArgs e)
		{
			OnListChanged(e);
		}

		public event ListChangedEventHandler ListChanged;

		protected virtual void OnListChanged(ListChangedEventArgs e)
		{
			var h = ListChanged;
			if (h != null)
				h(this, e);
		}
	}
}
