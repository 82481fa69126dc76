/*
 * List helpers that copy arrays, prune destroyed components in place, and resize lists by
 * truncating or padding.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public static class StaticFunction
    {
    public static List<T> ArrayToList<T>(this T[] array)
    {
        List<T> list = new List<T>();
        if (array != null)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(array[i]);
            }
        }
        return list;
    }

    public static List<T> ClearNull<T>(this List<T> lists) where T : Component
    {
        List<T> list = new List<T>();
        // Destroyed components test false and are dropped; the input is refilled with the
        // survivors, and a separate list is returned.
        for (int i = 0;  lists != null &&  i < lists.Count; i++)
        {
            if(lists[i])
            list.Add(lists[i]);
        }
        lists.Clear();
        lists.AddRange(list);
        return list;
    }


    public static void Resize<T>(this List<T> list, int sz, T c)
    {
        int cur = list.Count;
        if (sz < cur)
            list.RemoveRange(sz, cur - sz);
        else if (sz > cur)
        {
            if (sz > list.Capacity)//this bit is purely an optimisation, to avoid multiple automatic capacity changes.
                list.Capacity = sz;
            // For example, 2 items resized to 5 gains three copies of c, while resizing to 1
            // removes the last item.
            list.AddRange(Enumerable.Repeat(c, sz - cur));
        }
    }
    public static void Resize<T>(this List<T> list, int sz) where T : new()
    {
        // Only one new T is made, so for a class type every added slot references that same
        // object.
        Resize(list, sz, new T());
    }

}
