/*
 * Builds a string-keyed dictionary from a sequence, skipping items whose selected key is null and
 * keeping only the first item seen for each repeated key.
 */
using System;
using System.Collections.Generic;

namespace App;

internal static class DictionaryExtensions
{
    internal static Dictionary<string, T> ToDictionaryByKey<T>(this IEnumerable<T> items, Func<T, string?> keySelector)
    {
        var result = new Dictionary<string, T>();
        foreach (T item in items)
        {
            string? key = keySelector(item);
            if (key != null && !result.ContainsKey(key))
            {
                result.Add(key, item);
            }
        }

        return result;
    }
}
