/*
 * Holds one instance per type argument T, keyed by typeof(T), so Register replaces any earlier
 * instance for that type.
 */
using System;
using System.Collections.Generic;

namespace Belvinix.Core.Seller
{
    public class ScopeResolver
    {
        private readonly Dictionary<Type, object> _storage = new Dictionary<Type, object>();

        public void Register<T>(T instance)
            where T : class
        {
            _storage[typeof (T)] = instance;
        }

        public T Get<T>()
            where T : class
        {
            // The key is the type argument, not the runtime type: registering with
            // Register<Derived> and then calling Get<Base> throws KeyNotFoundException, as does
            // any type that was never registered.
            return (T) _storage[typeof (T)];
        }
    }
}
