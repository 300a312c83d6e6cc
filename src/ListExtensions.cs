using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;


/// <summary>
/// Some bonus functions for generic collections
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// Map all elements in list.
    /// </summary>
    /// <example>
    /// Example of how to use this method with a simple action:
    /// <code>
    /// fruitList.Map(e => e.nrOfParts = Random.Range(...));
    /// </code>
    /// </example>
    /// <typeparam name="T">The generic type parameter.</typeparam>
    /// <param name="list">The list.</param>
    /// <param name="action">The action.</param>
    public static void Map<T>(this IList<T> list, Action<T> action)
    {
        // The action receives each element. For value types, changing the argument does not change
        // the list.
        foreach (T c in list)
        {
            action(c);
        }
    }

    /// <summary>
    /// Check how many elements fulfill a provided criteria.
    /// </summary>
    /// <example>
    /// Example of how to use this method to test criteria on a simple type list:
    /// <code>
    /// int nrOfOrangeFruits = fruitList.Count(e => e.color == "orange");
    /// </code>
    /// </example>
    /// <param name="list">The list.</param>
    /// <param name="action">The action.</param>
    public static int Count<T>(this IList<T> list, Func<T, bool> action)
    {
        int nrOfElements = 0;

        foreach (T c in list)
        {
            if (action(c))
                nrOfElements++;
        }

        return nrOfElements;
    }

    /// <summary>
    /// Do an in-place shuffle of the list.
    /// </summary>
    /// <typeparam name="T">Any type</typeparam>
    /// <param name="list">Any list</param>
    public static void ShuffleInPlace<T>(this IList<T> list)
    {
        // Fisher–Yates shuffle. Random.Range with ints excludes its upper bound, so j lies in [i,
        // Count-1], and the last slot needs no swap.
        for (int i = 0; i < list.Count - 1; i++)
        {
            int j = Random.Range(i, list.Count);

            T swapped = list[i];
            list[i] = list[j];
            list[j] = swapped;
        }
    }

    /// <summary>
    /// Get a random element from a list.
    /// </summary>
    /// <param name="list">A list.</param>
    /// <returns>A random element.</returns>
    public static T RandomElementOrNull<T>(this IList<T> list) where T : class
    {
        if (list == null || list.Count == 0)
            return null;


        int i = Random.Range(0, list.Count);

        return list[i];
    }

    /// <summary>
    /// Get a random element from a list.
    /// </summary>
    /// <param name="list">A list.</param>
    /// <returns>A random element.</returns>
    public static T RandomElement<T>(this IList<T> list)
    {
        // The list must be non-empty. With Count 0 the index is 0 and the lookup throws.
        int i = Random.Range(0, list.Count);

        return list[i];
    }

    /// <summary>
    /// Returns -1 for a null or empty list, so callers must check before indexing.
    /// </summary>
    public static int RandomIndex<T>(this IList<T> list) 
    {
        if (list == null || list.Count == 0)
            return -1;

        return Random.Range(0, list.Count);
    }

    /// <summary>
    /// Returns a new list in the original order. A null list or predicate gives null rather than an
    /// empty list.
    /// </summary>
    public static List<T> Where<T>(this IList<T> list, Func<T, bool> predicate)
    {
        if (list == null || predicate == null)
            return null;

        List<T> output = new List<T>();

        for(int i = 0; i < list.Count; i++)
        {
            if(predicate(list[i]))
            {
                output.Add(list[i]);
            }
        }

        return output;

    }

}
