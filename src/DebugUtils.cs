/*
 * Formats arrays and dictionaries as braces around comma-separated items for logging, such as {1,
 * 2, 3} or {a:1, b:2}, returning "null" for a null collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class DebugUtils
{
    public static String ToString(Array array)
    {
        if (array == null)
        {
            return "null";
        }

        // Cast<object> lets any array type be enumerated, multi-dimensional ones flattened element
        // by element.
        return "{" +
            string.Join(", ", array.Cast<object>().Select(o => o.ToString()).ToArray())
            + "}";
    }

    public static String ToString<TKey, TValue>(Dictionary<TKey, TValue> dict)
    {
        if (dict == null)
        {
            return "null";
        }

        return "{" +
            string.Join(", ", dict.Select(kvp => kvp.Key.ToString() + ":" + kvp.Value.ToString())
            .ToArray())
            + "}";
    }
}
