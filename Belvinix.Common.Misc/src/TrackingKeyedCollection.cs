/*
 * Adds before and after notifications to every insert, remove, replace and clear on a keyed
 * collection. Each mutation override raises the pre-change event, lets the base class apply the
 * change, then raises the post-change event. A handler that throws on a pre-change event therefore
 * stops the change. Derived classes still supply keys through KeyedCollection's abstract
 * GetKeyForItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Belvinix.Common.Misc
{
    public abstract class TrackingKeyedCollection<TKey, TValue> :
        KeyedCollection<TKey, TValue>
    {
        public event EventHandler<EventArgsT<TValue>> ItemRemoving;

        public event EventHandler<EventArgsT<TValue>> ItemRemoved;

        public event EventHandler<EventArgsT<TValue>> ItemAdding;

        /// <summary>
        /// Carries the insertion index rather than the item, unlike the other three events.
        /// </summary>
        public event EventHandler<EventArgsT<int>> ItemAdded;

        protected TrackingKeyedCollection()
        {
        }

        protected TrackingKeyedCollection(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        protected TrackingKeyedCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold)
        {
        }

        protected virtual void OnItemRemoved(TValue removedItem)
        {
            // Извещаем подписчиков что удалили
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new EventArgsT<TValue>(removedItem));
            }
        }

        protected virtual void OnItemRemoving(TValue itemToRemove)
        {
            // Извещаем подписчиков что удаляем
            if (ItemRemoving != null)
            {
                ItemRemoving(this, new EventArgsT<TValue>(itemToRemove));
            }
        }

        /// <summary>
        /// The item parameter is not forwarded; subscribers receive only the index.
        /// </summary>
        protected virtual void OnItemAdded(TValue item, int index)
        {
            // Извещаем подписчиков что добавили
            if (ItemAdded != null)
            {
                ItemAdded(this, new EventArgsT<int>(index));
            }
        }

        protected virtual void OnItemAdding(TValue itemToAdd)
        {
            // Извещаем подписчиков что добавляем
            if (ItemAdding != null)
            {
                ItemAdding(this, new EventArgsT<TValue>(itemToAdd));
            }
        }

        protected override void ClearItems()
        {
            // The snapshot is needed because the collection is empty after base.ClearItems, yet
            // ItemRemoved must still receive each item.
            var backup = new TValue[Count];
            CopyTo(backup, 0);

            foreach (var item in this)
            {
                OnItemRemoving(item);
            }

            base.ClearItems();

            foreach (var item in backup)
            {
                OnItemRemoved(item);
            }
        }

        protected override void InsertItem(int index, TValue item)
        {
            OnItemAdding(item);
            base.InsertItem(index, item);
            OnItemAdded(item, index);
        }

        protected override void RemoveItem(int index)
        {
            // The item is fetched before removal so the post-removal event can still report it.
            var item = this[index];

            OnItemRemoving(item);
            base.RemoveItem(index);
            OnItemRemoved(item);
        }

        protected override void SetItem(int index, TValue item)
        {
            var oldValue = this[index];

            // A replacement is reported as removing the old value and adding the new one; both
            // pre-change events run before the swap and both post-change events after it.
            OnItemRemoving(oldValue);
            OnItemAdding(item);
            base.SetItem(index, item);
            OnItemRemoved(oldValue);
            OnItemAdded(item, index);
        }
    }
}
