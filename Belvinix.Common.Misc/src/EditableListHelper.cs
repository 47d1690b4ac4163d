/*
 * Accepts, rejects or checks for changes across BLToolkit editable objects held in lists. An
 * ObjectBinder is unwrapped to its List first, and a list that itself implements IEditable is
 * treated as one unit rather than walked item by item. Only the IList overloads of AcceptChanges
 * and RejectChanges walk plain lists, recursing into nested lists. The object overloads take a
 * single item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BLToolkit.EditableObjects;
using BLToolkit.ComponentModel;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Хэлпер работы с коллекциями классов EditableList, EditableObject, ObjectBinder
    /// </summary>
    public static class EditableListHelper
    {
        #region IList

        /// <summary> Принимает все изменения в элементах коллекции, поддержтвающих интерфейс IEditable. Коллекция поддерживает тип ObjectBinder </summary>
        public static void AcceptChanges(IList list)
        {
            // A null list throws ArgumentNullException. If the list implements IEditable it is
            // handed the whole call and its items are not visited here; otherwise each element
            // that is a list is recursed into and each IEditable element is accepted.
            if (list == null) throw new ArgumentNullException("list");

            var objectBinder = list as ObjectBinder;
            if (null != objectBinder)
            {
                AcceptChanges(objectBinder.List);
                return;
            }
            var editable = list as IEditable;
            if (null != editable)
            {
                editable.AcceptChanges();
                return;
            }
            foreach (Object o in list)
            {
                if (o is IList) AcceptChanges((IList)o);
                if (o is IEditable) ((IEditable)o).AcceptChanges();
            }
        }

        /// <summary> Отменяет изменения в элементах коллекции, поддержтвающих интерфейс IEditable. Коллекция поддерживает тип ObjectBinder </summary>
        public static void RejectChanges(IList list)
        {
            // Mirrors AcceptChanges(IList): binder unwrapped, IEditable list handled as a whole,
            // otherwise elements visited one by one.
            if (list == null) throw new ArgumentNullException("list");

            var objectBinder = list as ObjectBinder;
            if (null != objectBinder)
            {
                RejectChanges(objectBinder.List);
                return;
            }
            var editable = list as IEditable;
            if (null != editable)
            {
                editable.RejectChanges();
                return;
            }
            foreach (Object o in list)
            {
                if (o is IList) RejectChanges((IList)o);
                if (o is IEditable) ((IEditable)o).RejectChanges();
            }
        }

        /// <summary> Конвертирует типизированный список non-generics (т.е. IList) к типу List<T> </summary>
        public static List<T> ConvertToListOf<T>(IList list)
        {
            // The element type comes from BLToolkit's TypeHelper; if T is neither that type nor
            // one of its base types, InvalidCastException is thrown before any item is copied.
            Type objType = BLToolkit.Reflection.TypeHelper.GetListItemType(list);
            if (!BLToolkit.Reflection.TypeHelper.IsSameOrParent(typeof(T), objType)) throw new InvalidCastException();

            List<T> result = new List<T>();

            foreach (Object o in list)
            {
                result.Add( (T)o);
            }
            return result;
        }

        /// <summary> Возвращает признак изменений в списке. Правила определения Dirty смотри в IsDirty(object) </summary>
        public static bool IsDirty(IList list)
        {
            // A plain list that is neither an ObjectBinder nor IEditable returns false, even if
            // some of its items are dirty.
            if(list == null) throw new ArgumentNullException("list");

            var objectBinder = list as ObjectBinder;
            if (null != objectBinder)   return IsDirty(objectBinder.List);

            var editable = list as IEditable;
            if (null != editable)       return editable.IsDirty;

            return false; //Если коллекцию нельзя привести к IEditable, то это не наш тип
        }
        #endregion

        #region Выделены в отдельные методы, что бы не было неоднозначности при вызовах и не страдала производительность генериков
        /// <summary>
        /// Calls whose argument has the static type object bind here instead of to the IList
        /// overload. A null argument is ignored, and the IEditable and ObjectBinder checks are
        /// independent.
        /// </summary>
        public static void AcceptChanges(object obj)
        {
            if (obj == null) return;
            var editable = obj as IEditable;
            if (null != editable) editable.AcceptChanges();
            var objectBinder = obj as ObjectBinder;
            if (null != objectBinder) AcceptChanges(objectBinder.List);
        }
        
        /// <summary>
        /// Unlike AcceptChanges(object), an ObjectBinder argument is not unwrapped here.
        /// </summary>
        public static void RejectChanges(object obj)
        {
            if (obj == null) return;
            var editable = obj as IEditable;
            if (null != editable) editable.RejectChanges();
        }

        /// <summary>
        /// A null argument gives false, but a non-null object that is not IEditable throws
        /// ArgumentException, unlike IsDirty(IList), which returns false.
        /// </summary>
        public static bool IsDirty(object obj)
        {
            if (obj == null) return false;
            var editable = obj as IEditable;
            if (null != editable) return editable.IsDirty;
            throw new ArgumentException("Cannot decide dirty or not for object of type:" + obj.GetType().Name);
        }
        #endregion
    }
}
