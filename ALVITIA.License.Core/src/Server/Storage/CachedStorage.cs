using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVITIA.License.Core.Server.Storage
{
    /// <summary>
    /// Хранилище данных лицензии
    /// </summary>
    public class CachedStorage : MemoryStorage
    {
        private readonly ILicenseStorage _storage;

        /// <summary>
        /// Создание экземпляра хранилища
        /// </summary>
        /// <param name="storage">Обертываемый экземпляр хранилища</param>
        public CachedStorage(ILicenseStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Сохраняет данные лицензии в хранилище
        /// </summary>
        /// <param name="license">Лицензия для сохранения</param>
        public override void Save(SoftwareLicense license)
        {
            // The cache is written before the wrapped store, so if the wrapped save throws, the
            // cache still holds the new state.
            base.Save(license);
            _storage.Save(license);
        }

        /// <summary>
        /// Возвращает данные лицензии по указанному идентификатору
        /// </summary>
        /// <param name="guid">Идентификатор лицензии</param>
        /// <returns>Данные лицензии</returns>
        public override SoftwareLicense Get(Guid guid)
        {
            // A miss in the cache falls through to the wrapped store, and a hit there is cached
            // for later reads.
            return base.Get(guid) ?? TryAdd(_storage.Get(guid));
        }

        /// <summary>
        /// Nulls are never cached, so an unknown license is looked up in the wrapped store again on
        /// every call.
        /// </summary>
        private SoftwareLicense TryAdd(SoftwareLicense r)
        {
            // Uses base.Save so that filling the cache never writes back to the wrapped store.
            if (r != null) base.Save(r);
            return r;
        }

        /// <summary>
        /// Возвращает лицензию по коду продукта
        /// </summary>
        /// <param name="product">Код продукта</param>
        /// <returns>Данные лицензии</returns>
        public override SoftwareLicense Get(string product)
        {
            return  base.Get(product) ?? TryAdd(_storage.Get(product));
            
        }

        /// <summary>
        /// Возвращает коллекцию всех лицензий
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<SoftwareLicense> All()
        {
            // Always reads the wrapped store and refreshes the cache from it, so licenses held
            // only in the cache are not returned.
            var all = _storage.All().ToList();
            foreach (var license in all)
            {
                TryAdd(license);
            }
            return all;
        }
    }
}
