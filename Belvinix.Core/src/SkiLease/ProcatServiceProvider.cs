using System;
using System.Collections.Concurrent;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Представляет провайдер сервисов процессинга
    /// </summary>
    public class ProcatServiceProvider : IServiceProvider
    {
        #region fields

        /// <summary>
        /// Хранит сервисы процессинга
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _services;

        #endregion

        #region constructors

        /// <summary>
        /// Создание нового экземпляра класса <see cref="ProcatServiceProvider"/>
        /// </summary>
        public ProcatServiceProvider()
        {
            _services = new ConcurrentDictionary<Type, object>();
        }

        #endregion

        /// <summary>
        /// Регистрирует сервис провайдера заданного типа
        /// </summary>
        /// <typeparam name="T">Тип сервиса</typeparam>
        /// <param name="service">Экземпляр сервиса</param>
        public void AddService<T>(object service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            // TryAdd keeps the first service registered for a type; a second registration of the
            // same type is silently ignored rather than replacing it, so call RemoveService first
            // to swap a service.
            _services.TryAdd(typeof(T), service);
        }

        /// <summary>
        /// Получает зарегистрированный сервис процессинга
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (null == serviceType)
                throw new ArgumentNullException("serviceType");
            object result;
            // Returns null when nothing is registered for the type, as IServiceProvider callers
            // expect; lookup is by exact type, so a service registered under an interface is not
            // found by its concrete type.
            _services.TryGetValue(serviceType, out result);
            return result;
        }

        public void RemoveService(Type serviceType)
        {
            if (null == serviceType)
                throw new ArgumentNullException("serviceType");
            object result;
            // Removing a type that was never registered is not an error.
            _services.TryRemove(serviceType, out result);
        }
    }
}
