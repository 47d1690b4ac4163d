/*
 * Binder that watches each EditableObject in its List. When an item finishes an edit and is dirty,
 * UpdateOrInsertItem is raised; the item's changes are accepted unless a handler cancels, and are
 * otherwise rolled back. When an item is removed, DeleteItem is raised, and if a handler throws,
 * the item is restored to the list. _reserveList mirrors the list so the removed item can still be
 * found by its old index. Every list item must be an EditableObject, because the handlers cast to
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using BLToolkit.EditableObjects;
using BLToolkit.ComponentModel;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Обрабатывает, когда произошло удаление строки, вставка або апдейт
    /// </summary>
    public class EditableObjectBinder : ObjectBinder
    {
        /// <summary>
        /// The delegates are created once in the constructor, so the same instances are used for +=
        /// and -= and unsubscription matches.
        /// </summary>
        private readonly ObjectEditEventHandler _itemEditHandler;
        private readonly PropertyChangedEventHandler _itemPropChangedHandler;

        #region Event DeleteItem

        /// <summary>
        /// Used only as a key into the component's Events handler list; one key object is shared by
        /// all instances.
        /// </summary>
        private static readonly object DeleteItemEvent = new object();

        /// <summary>
        /// Событие удаление элемента коллекции
        /// </summary>
        [Browsable(true)]
        public event EventHandler<EventArgsT<EditableObject>> DeleteItem
        {
            add { Events.AddHandler(DeleteItemEvent, value); }
            remove { Events.RemoveHandler(DeleteItemEvent, value); }
        }

        #endregion

        #region Event UpdateOrInsertItem

        private static readonly object UpdateOrInsertItemEvent = new object();

        /// <summary>
        /// Событие апдейт или вставка элемента коллекции
        /// </summary>
        [Browsable(true)]
        public event EventHandler<CancelEventArgsT<EditableObject>> UpdateOrInsertItem
        {
            add { Events.AddHandler(UpdateOrInsertItemEvent, value); }
            remove { Events.RemoveHandler(UpdateOrInsertItemEvent, value); }
        }

        #endregion


        #region Constructors

        public EditableObjectBinder() 
            : this(null)
        {
        }

        /// <summary>
        /// Adding to a container ties this component's lifetime and disposal to its designer
        /// container.
        /// </summary>
        public EditableObjectBinder(System.ComponentModel.IContainer container)
        {
            if (container != null)
                container.Add(this);

            InitializeComponent();
            _itemEditHandler = ItemObjectEdit;
            _itemPropChangedHandler = ItemPropertyChanged;
        }

        #endregion

        protected virtual void  OnDeleteItem(EditableObject item, int oldIndex)
        {
            var handler = (EventHandler<EventArgsT<EditableObject>>)Events[DeleteItemEvent];
            if (handler != null) handler(this, new EventArgsT<EditableObject>(item));
        }

        /// <summary>
        /// With no subscribers cancel is false, so dirty edits are accepted by default.
        /// </summary>
        protected virtual void  OnUpdateOrInsertItem(EditableObject item, out bool cancel)
        {
            var handler = (EventHandler<CancelEventArgsT<EditableObject>>)Events[UpdateOrInsertItemEvent];

            if (handler != null)
            {
                var args = new CancelEventArgsT<EditableObject>(item);
                handler(this, args);
                cancel = args.Cancel;
            }
            else
            {
                cancel = false;
            }
        }


        /// <summary>
        /// Kept in the same order as List, so the index of an add or delete event points to the
        /// same item in both.
        /// </summary>
        private readonly List<EditableObject> _reserveList = new List<EditableObject>();

        /// <summary>
        /// Обработчик события владельца коллекции
        /// </summary>
        /// <param name="e">Аргументы события</param>
        /// <remarks>
        /// Каждому новому айтему коллекции подвешиваем обработчики.
        /// Также копируем состав коллекции, что бы знать состав айтемов на момент вызова
        /// OnListChanged, т.к. порядок вызова обработчиков не известен и обработчики наших
        /// дельных айтемов могут быть вызваны ранее нашего обработчика.
        /// </remarks>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:

                    // Inserting at NewIndex keeps the mirror aligned; a non-EditableObject item
                    // throws InvalidCastException here.
                    var newEditItem = (EditableObject)List[e.NewIndex];
                    _reserveList.Insert(e.NewIndex, newEditItem);

                    newEditItem.ObjectEdit += _itemEditHandler;
                   newEditItem.PropertyChanged += _itemPropChangedHandler;

                    goto case ListChangedType.ItemChanged;

                case ListChangedType.ItemDeleted:

                    // By the time ItemDeleted arrives the item is already gone from List, so it
                    // can only be found in the mirror at the same index.
                    var oldEditeItem = _reserveList[e.NewIndex];

                    _reserveList.RemoveAt(e.NewIndex);

                    oldEditeItem.ObjectEdit -= _itemEditHandler;
                    oldEditeItem.PropertyChanged -= _itemPropChangedHandler;

                    try
                    {
                        OnDeleteItem(oldEditeItem, e.NewIndex);
                    }
                    catch (Exception)
                    {
                        // The item's pending changes are rejected, it is put back at its former
                        // index, and the exception is rethrown, so base.OnListChanged is not
                        // called for this deletion.
                        oldEditeItem.RejectChanges();
                        List.Insert(e.NewIndex, oldEditeItem);
                        throw;
                    }

                    goto case ListChangedType.ItemChanged;

                case ListChangedType.Reset:

                    // After a reset, the old items are unsubscribed and the mirror is rebuilt from
                    // the current List.
                    foreach (var item in _reserveList)
                    {
                        item.ObjectEdit -= _itemEditHandler;
                        item.PropertyChanged -= _itemPropChangedHandler;
                    }
                    _reserveList.Clear();

                    for (var i = 0; i < List.Count; i++)
                    {
                        _reserveList.Add((EditableObject)List[i]);
                        _reserveList[i].ObjectEdit += _itemEditHandler;
                        _reserveList[i].PropertyChanged += _itemPropChangedHandler;
                    }

                    goto case ListChangedType.ItemChanged;

                // These types are passed to the base unchanged. ItemMoved is the only
                // ListChangedType that reaches the default branch, so moving an item throws
                // NotSupportedException.
                case ListChangedType.ItemChanged: // A property was changed.

                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                case ListChangedType.PropertyDescriptorChanged:

                    // Raise an OnListChanged event on the container.
                    base.OnListChanged(e);
                    break;

                default:
                    throw new NotSupportedException("Выполненное изменение источника данных не поддерживается " + e.ListChangedType);
            }
        }

        private static void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications with an empty property name or no sender are ignored.
            if (string.IsNullOrEmpty(e.PropertyName) || sender == null)
                return;

            var editObj = (EditableObject)sender;
            var editProp = editObj.GetType().GetProperty(e.PropertyName, BindingFlags.Instance | BindingFlags.Public);
            if (editProp != null)
            {
                object resObj = editProp.GetValue(editObj, null);

                string.Format("[Inventory] PropChange. PropName='{0}', Value='{1}'", e.PropertyName, resObj);
            }
        }

        private void ItemObjectEdit(object sender, ObjectEditEventArgs args)
        {
            var item = (EditableObject)sender;

            if (List.Contains(sender))
            {
                // Only a completed change edit on a dirty item is reported; other edit types and
                // unchanged items are ignored.
                if (item.IsDirty && args.EditType == ObjectEditType.Change)
                {
                    try
                    {
                        bool cancel;
                        OnUpdateOrInsertItem(item, out cancel);
                        if (!cancel)
                        {
                            item.AcceptChanges();
                        }
                    }
                    finally
                    {
                        // If the handler cancelled or threw, the item is still dirty here and is
                        // rolled back to its original values; an exception still propagates after
                        // the rollback.
                        if (item.IsDirty)
                        {
                            item.RejectChanges();
                        }
                    }
                }
            }
            else
            {
                // Items no longer in List only lose their ObjectEdit handler here; the
                // PropertyChanged handler stays attached.
                item.ObjectEdit -= _itemEditHandler;
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

    }

}
