/*
 * Keeps a registry of ICache instances keyed by non-empty strings, filled through Register and
 * looked up through Get.
 */
using System;
using System.Collections.Generic;

namespace Jalrarex.Unity.Caching
{
    /// <summary>
    /// Предоставляет методы для управления кэшированием.
    /// </summary>
    public static class Cache
    {
        /// <summary>
        /// Static, so registrations are shared by all callers for the life of the application
        /// domain.
        /// </summary>
        private static readonly IDictionary<string, ICache> _registered = new Dictionary<string, ICache>();

        public static void Register(string key, ICache cache)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw (new ArgumentException("key is null or empty"));
            }
            if (cache == null)
            {
                throw (new ArgumentNullException("cache"));
            }
            // A key can be registered once; a second Register with the same key throws
            // ArgumentException.
            if (_registered.ContainsKey(key))
            {
                throw (new ArgumentException(String.Format("The cache \"{0}\" already registered.", key)));
            }

            _registered.Add(key, cache);
        }

        public static ICache Get(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw (new ArgumentException("key is null or empty"));
            }
            
            ICache cache = null;
            // An unregistered key yields null instead of an exception.
            _registered.TryGetValue(key, out cache);

            return cache;
        }
    }
}
