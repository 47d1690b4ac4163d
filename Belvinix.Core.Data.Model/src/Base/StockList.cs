/*
 * Typed list of Stock entities over BLToolkit's untyped EditableArrayList, adding the IList<T>
 * surface by casting to and from the base. AcceptChanges and RejectChanges cascade from the list
 * to every item behind a reentrancy flag. IsDirty combines the list's own record of added and
 * deleted items with each item's dirtiness. The public AddRange and the typed Add route additions
 * through change tracking, Remove by Id drops every match, and Sort reorders items in place and
 * signals a single reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BLToolkit.EditableObjects;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Passing typeof(T) to the base fixes the element type for every constructor.
    /// </summary>
    public class StockList<T> : EditableArrayList, IList<T> where T : Stock
    {
        #region Constructors

        public StockList() : base(typeof(T)) { }

        public StockList(int capacity)
            : base(typeof(T), capacity) { }

        public StockList(ICollection c)
            : base(typeof(T), c) { }

        public StockList(bool trackChanges)
            : base(typeof(T), trackChanges) { }

        public StockList(int capacity, bool trackChanges)
            : base(typeof(T), capacity, trackChanges) { }

        public StockList(ICollection c, bool trackChanges)
            : base(typeof(T), c, trackChanges) { }

        /// <summary>
        /// This copy constructor always passes true to the base.
        /// </summary>
        public StockList(StockList<T> list) : base(list, true) { }
        public StockList(StockList<T> list, bool trackChanges) : base(list, trackChanges) { }

        #endregion

        #region EditableObject Members

        /// <summary>
        /// Guards against re-entry, for example when an item's accept or reject leads back into
        /// this list.
        /// </summary>
        private bool _isChanging;

        public override void AcceptChanges()
        {
            if (_isChanging)
            {
                return;
            }

            try
            {

                _isChanging = true;

                // Items commit first, then the base clears the list-level records of added and
                // deleted items.
                for (int i = 0; i < Count; i++)
                {
                    this[i].AcceptChanges();
                }
                base.AcceptChanges();
            }
            finally
            {
                _isChanging = false;
            }
        }

        public override void RejectChanges()
        {
            if (_isChanging)
            {
                return;
            }

            try
            {
                _isChanging = true;

                // List-level rejection runs before the items are reverted; the loop then reverts
                // whatever the list holds afterwards.
                base.RejectChanges();

                foreach (T item in this)
                {
                    item.RejectChanges();
                }
            }
            finally
            {
                _isChanging = false;
            }
        }

        public override bool IsDirty
        {
            get
            {
                // Either record may be null; a non-empty one makes the list dirty even when no
                // item is.
                if (NewItems != null && NewItems.Count > 0 ||
                    DelItems != null && DelItems.Count > 0)
                {
                    return true;
                }

                // Otherwise the list is dirty only if at least one item is.
                return this.FirstOrDefault(o => o.IsDirty) != null;
            }
        }

        #endregion

        public override void AddRange(System.Collections.ICollection c)
        {
            // The public overload always uses the tracked path.
            AddRange(c, true);
        }

        protected void AddRange(System.Collections.ICollection c, bool trackingChanges)
        {
            if (trackingChanges)
            {
                // Each element is cast to T, so an element of another type throws
                // InvalidCastException partway through.
                foreach (T x in c)
                {
                    // Resolves to the virtual Add(T), so a subclass override of it also applies
                    // here.
                    Add(x);
                }
            }
            else
            {
                // The untracked path hands the whole collection to the base in one call.
                base.AddRange(c);
            }
        }

        #region IList<T> Members

        /// <summary>
        /// Sealed so subclasses cannot change it; Obsolete steers callers to the typed Add.
        /// </summary>
        [Obsolete("Use Add(T item)")]
        public sealed override int Add(object value)
        {
            return base.Add(value);
        }

        public int IndexOf(T item)
        {
            return base.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            base.Insert(index, item);
        }

        public T this[int index]
        {
            get { return (T)base[index]; }
            set { base[index] = value; }
        }

        #endregion

        #region ICollection<T> Members

        public virtual void Add(T item)
        {
            base.Add(item);
        }

        public bool Contains(T item)
        {
            return base.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            // Checks first so the result says whether anything was removed.
            if (!base.Contains(item)) return false;
            base.Remove(item);
            return true;
        }

        public int Remove(int stockId)
        {
            // Matches are collected before removal because removing while enumerating the list
            // would break the enumeration; two items with Id 4 give a result of 2, no match gives
            // 0.
            var itemsToRemove = new List<T>();
            foreach (var item in this)
            {
                if (item.Id == stockId)
                {
                    itemsToRemove.Add(item);
                }
            }
            foreach (T deletedItem in itemsToRemove)
            {
                base.Remove(deletedItem);
            }
            return itemsToRemove.Count;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Hides the base enumerator so foreach over this list yields T.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(base.GetEnumerator());
        }

        /// <summary>
        /// Wraps the base enumerator and casts Current to T; there is nothing to dispose.
        /// </summary>
        private class Enumerator : IEnumerator<T>
        {
            private readonly IEnumerator _enumerator;

            public Enumerator(IEnumerator enumerator)
            {
                _enumerator = enumerator;
            }

            #region IEnumerator<T> Members

            T IEnumerator<T>.Current
            {
                get { return (T)_enumerator.Current; }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return _enumerator.Current; }
            }

            bool IEnumerator.MoveNext()
            {
                return _enumerator.MoveNext();
            }

            void IEnumerator.Reset()
            {
                _enumerator.Reset();
            }

            #endregion

            #region IDisposable Members

            void IDisposable.Dispose()
            {
            }

            #endregion
        }

        #endregion

        public void ForEach(System.Action<T> action)
        {
            if (action == null) throw new ArgumentNullException("action");
            foreach (T item in this)
            {
                action(item);
            }
        }

        protected void Sort(Comparison<T> comparison)
        {
            // Lists of zero or one item are left untouched and raise no event.
            var count = Count;
            if (count > 1)
            {
                var a = new T[count];
                // Sorting a snapshot array keeps the comparison away from the list while it is
                // being rewritten.
                CopyTo(a);
                Array.Sort(a, comparison);

                for (int i = 0; i < Count; i++)
                {
                    // Writes the sorted order back through the indexer, one slot at a time.
                    this[i] = a[i];
                }

                // One Reset notification tells bound views to reload the list after the per-slot
                // writes.
                OnListChanged(ListChangedType.Reset, 0);
            }
        }
    }
}
