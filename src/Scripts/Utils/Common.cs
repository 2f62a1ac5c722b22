/*
 * Holds small generic helpers: a swap by reference and an in-place shuffle.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Common
{
    public static void Swap<T>(ref T a, ref T b)
    {
        var temp = a;
        a = b;
        b = temp;
    }

    /// <summary>Fisher-Yates, in place.</summary>
    public static void Shuffle<T>(List<T> list)
    {
        for (var i = list.Count - 1; i > 0; i--)
        {
            // Integer Random.Range excludes its maximum, so j spans 0 to i and an element may stay
            // in place.
            var j = Random.Range(0, i + 1);
            var temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }
}
