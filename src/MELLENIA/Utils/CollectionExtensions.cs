/*
 * LINQ and Array shortcuts under the names of List methods, plus a typed dictionary lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELLENIA.Utils
{
    public static class CollectionExtensions
    {
        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Any(predicate);
        }

        public static bool Exists<T>(this IEnumerable<T> source, Predicate<T> match)
        {
            return source.Any(x => match(x));
        }

        public static T Find<T>(this T[] array, Predicate<T> match)
        {
            return Array.Find(array, match);
        }

        /// <summary>
        /// Gives default(T) for a null dictionary, a missing key, a null value or a value of
        /// another type. For example, a boxed int 5 read as long gives 0, not 5.
        /// </summary>
        public static T GetValueOrDefault<T>(this IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary != null && dictionary.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return default(T);
        }
    }
}
