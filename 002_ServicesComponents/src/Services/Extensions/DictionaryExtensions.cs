/*
 * Adds a two-argument AddOrUpdate to ConcurrentDictionary that sets the key to the given value.
 */
using System.Collections.Concurrent;

namespace Services.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<TKey,TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The update delegate ignores the old value, so the last caller's value wins.
            dictionary.AddOrUpdate(key, value, (k,v) => value);
        }
    }
}
