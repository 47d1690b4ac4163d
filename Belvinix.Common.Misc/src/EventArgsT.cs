/*
 * Event data wrapping a single value of type T. The implicit conversion lets a bare T be passed
 * wherever these args are expected.
 */
using System;

namespace Belvinix.Common.Misc
{
    public class EventArgsT<T> : EventArgs
    {
        private T _t;

        public EventArgsT(T Target)
        {
            _t = Target;
        }

        public T Target { get { return _t; } }

        public static implicit operator EventArgsT<T>(T t)
        {
            return new EventArgsT<T>(t);
        }
    }
}
