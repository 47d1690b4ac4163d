using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Хелпер для овзможности использовать кеширование.
    /// В .Net есть проблема с утечками памяти, когда приходится создавать сериалайзеры в динамике.
    /// Все обходные пути сводятся к созданию кеширования. На случай смены метода кеширования создан этот хелпер.
    /// В общественном использовании этот хелпер имеет смысл, когда остутствует возможность использования кеширования.
    /// </summary>
    public static class XmlSerializerHelper
    {
        private static readonly Dictionary<Type, XmlSerializer> _cache;

        /// <summary>
        /// _cCache backs GetSerializer and _cache backs GetSerializerOld. The two never share
        /// entries.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _cCache;

        static XmlSerializerHelper()
        {
            _cache = new Dictionary<Type, XmlSerializer>();
            _cCache = new ConcurrentDictionary<Type, XmlSerializer>();
        }

        /// <summary>
        /// Получение сериалайзера.
        /// </summary>
        public static XmlSerializer GetSerializer(Type type)
        {
            XmlSerializer serializer;
            // Two threads may both miss and each build a serializer. The indexer keeps the last
            // one, so callers can briefly hold different but equivalent instances.
            if (!_cCache.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(type);
                _cCache[type] = serializer;
            }
            return serializer;
        }

        /// <summary>
        /// Получение сериалайзера.
        /// </summary>
        public static XmlSerializer GetSerializerOld(Type type)
        {
            XmlSerializer serializer;
            // Первая проверка, чтение также под блокировкой.
            bool found;
            lock (_cache)
            {
                found = _cache.TryGetValue(type, out serializer);
            }
            if (!found)
            {
                // Синхронизируемся.
                lock (_cache)
                {
                    // Вторая проверка под блокировкой.
                    if (!_cache.TryGetValue(type, out serializer))
                    {
                        serializer = new XmlSerializer(type);
                        // Add throws on a duplicate key. The second check under the lock keeps a
                        // racing thread from adding twice.
                        _cache.Add(type, serializer);
                    }
                }
            }
            return serializer;
        }
    }
}
