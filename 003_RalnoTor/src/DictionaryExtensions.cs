/*
 * Extends IDictionary with an upsert: an existing key gets its value overwritten and a missing key
 * is added, so Add never throws for a duplicate.
 */
using System.Collections.Generic;

namespace RalnoTor
{
    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if(dict.ContainsKey(key))
            {
                dict[key] = value;         
            }
            else
            {
                dict.Add(key, value);
            }
        }
    }
}
