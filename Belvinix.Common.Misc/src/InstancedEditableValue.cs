/*
 * Holds a value together with its last accepted copy, so changes can be detected and undone. When
 * the value itself implements IEditable, accept and reject are passed on to it after the local
 * value has been settled.
 */
using BLToolkit.EditableObjects;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Хранилище значения свойства (InstanceType): помнит принятое значение для отмены изменений
    /// </summary>
    public class InstancedEditableValue<T> : IEditable
    {
        private T _value;
        private T _original;

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsDirty
        {
            get
            {
                var editable = _value as IEditable;
                // Dirty if Equals finds the value differs from the accepted one or, when it is the
                // same object, if the inner editable reports its own changes.
                return !Equals(_value, _original) || editable != null && editable.IsDirty;
            }
        }

        public void AcceptChanges()
        {
            _original = _value;
            var editable = _value as IEditable;
            if (editable != null) editable.AcceptChanges();
        }

        public void RejectChanges()
        {
            // The value is restored first, so the reject goes to the accepted object and not to
            // the discarded one.
            _value = _original;
            var editable = _value as IEditable;
            if (editable != null) editable.RejectChanges();
        }
    }
}
