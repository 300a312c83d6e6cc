/*
 * Random helpers over UnityEngine.Random. RandomEnumValue picks a declared value uniformly, using
 * the int Range overload, whose upper bound is exclusive.
 */
using System;
using UnityEngine;

public static class MathUtils {
    public static T RandomEnumValue<T>()
    {
        var values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }

    public static bool Chance(float value)
    {
        return UnityEngine.Random.value < value;
    }

    public static bool CoinFlip()
    {
        return UnityEngine.Random.value < 0.5f;
    }
}
