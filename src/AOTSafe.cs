/*
 * Dictionary iteration through a delegate, avoiding foreach over struct enumerators, which AOT
 * compilation on iOS handled badly.
 */
using System;
using System.Collections.Generic;

public static class AOTSafe
{
    public static void Foreach<K, V>(Dictionary<K, V> dict, Action<KeyValuePair<K, V>> action)
    {
        var e = dict.GetEnumerator();
        while (e.MoveNext())
        {
            action(e.Current);
        }
    }
}
