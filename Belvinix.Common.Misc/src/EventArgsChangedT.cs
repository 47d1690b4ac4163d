/*
 * Event data carrying the old and new value of type T, plus an optional property name. The
 * two-argument constructor leaves the name null, and all three values are fixed at construction
 * and exposed read-only.
 */
using System;

namespace Belvinix.Common.Misc
{
    public class EventArgsChangedT<T> : EventArgs
    {
        private T _old;
        private T _new;
        private string _propName;

        public EventArgsChangedT(T oldValue, T newValue)
            : this(oldValue, newValue, null)
        {
        }

        public EventArgsChangedT(T oldValue, T newValue, string propName)
        {
            _old = oldValue;
            _new = newValue;
            _propName = propName;
        }

        public T NewValue { get { return _new; } }
        public T OldValue { get { return _old; } }
        public string PropertyName { get { return _propName; } }
    }
}
