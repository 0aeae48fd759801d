/*
 * Extension that reads a typed value from a string-keyed object dictionary. It returns true only
 * when the key is non-empty, present, and holds a value of type T; otherwise value is default(T).
 * A stored null also returns false.
 */
using System.Collections.Generic;

namespace comm.ClassesExtension
{
    static class DictionaryExtensions
    {
        internal static bool GetKeyValue<T>(this Dictionary<string, object> dict, string key, out T value)
        {
            value = default(T);
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if(dict.TryGetValue(key, out object objectValue))
            {
                if (objectValue is T genericValue)
                {
                    value = genericValue;
                    return true;
                }
            }
            return false;
        }
    }
}
