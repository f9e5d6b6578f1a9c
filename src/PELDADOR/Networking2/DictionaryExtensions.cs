/*
 * Dictionary helpers of the networking framework: CreateOrGet fills a missing entry with a new
 * value, so nested dictionaries and lists can be reached in one chained call.
 */
using System.Collections.Generic;

namespace PELDADOR.Networking2
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value stored for key; when there is none, stores a new TValue for it first.
        /// </summary>
        public static TValue CreateOrGet<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = new TValue();
                dictionary[key] = value;
            }
            return value;
        }
    }
}
