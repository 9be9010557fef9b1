/*
 * Keeps a tree of nested Dictionary<object, object> values under one DataSerializer key and reads
 * or writes it by a path of keys. For example, SetData("k", 3, "a", "b") stores root["a"]["b"] =
 * 3, and GetData<int>("k", "a", "b") then returns 3.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataUtils
{

    /// <summary>
    /// Walks the keys from the root. The first missing key returns default(T). With no keys, the
    /// root dictionary itself is cast to T.
    /// </summary>
    public static T GetData<T>(string dataKey, params object[] dictKeys)
    {
        var dict = DataSerializer.GetData<Dictionary<object, object>>(dataKey, new Dictionary<object, object>());

        object data = dict;
        foreach(var k in dictKeys)
        {
            var d = (Dictionary<object, object>)data;
            if (!d.ContainsKey(k))
            {
                return default(T);
            }

            data = d[k];
        }
        return (T)data;
    }

    /// <summary>
    /// Creates any missing intermediate dictionaries, then assigns the value at the last key. It
    /// needs at least one key. The whole root is then handed back to DataSerializer.
    /// </summary>
    public static void SetData(string dataKey, object data, params object[] dictKeys)
    {
        var dict = DataSerializer.GetData<Dictionary<object, object>>(dataKey, new Dictionary<object, object>());
        var itr = dict;
        for (int i = 0; i < dictKeys.Length - 1; i++)
        {
            var k = dictKeys[i];
            if (!itr.ContainsKey(k))
            {
                itr[k] = new Dictionary<object, object>();
            }
            itr = (Dictionary<object, object>)itr[k];
        }

        itr[dictKeys[dictKeys.Length - 1]] = data;

        DataSerializer.SetData(dataKey, dict, false);
    }

    /// <summary>
    /// Returns false when nothing is stored under the data key or when any key along the path is
    /// missing. With no keys, it only checks that the root exists.
    /// </summary>
    public static bool ExistsData(string dataKey, params object[] dictKeys)
    {
        var dict = DataSerializer.GetData<Dictionary<object, object>>(dataKey);
        if(dict == null)
        {
            return false;
        }

        object data = dict;
        foreach (var k in dictKeys)
        {
            var d = (Dictionary<object, object>)data;
            if (!d.ContainsKey(k))
            {
                return false;
            }

            data = d[k];
        }
        return true;
    }
}
