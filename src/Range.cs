/*
 * Serializable float interval, 0 to 1 by default, sampled with the float Random.Range, which
 * includes both ends.
 */
using UnityEngine;
using System;


[Serializable]
public class Range
{
	public float min;
	public float max = 1f;

    public Range()
    {
    }

    public Range(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    public float GetRandomValueInRange()
    {
        return UnityEngine.Random.Range(min, max);
    }
}
