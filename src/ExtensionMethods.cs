using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Extension methods provide ways to add methods to existing
/// classes without having to use inheritance. Currently
/// used to allow for List shuffling easily.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// One shared generator, because fresh instances created quickly can share a seed and repeat an
    /// order.
    /// </summary>
    private static System.Random rng = new System.Random();

    /// <summary>
    /// Shuffles a list randomly
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        // Fisher-Yates: each pass swaps position n with a random index from 0 to n, so every order
        // is equally likely. Lists of zero or one item are left unchanged.
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
