using System;
using UnityEngine;

/// <summary>
/// Custom int compare data structure
/// </summary>
[Serializable]
public class IntRelation
{
    public enum Is
    {
        Exactly,
        AtLeast,
        AtMost,
        DivisibleBy,
        NotDivisibleBy,
    }


    /// <summary>
    /// The relation to the compare value
    /// </summary>
    [SerializeField]
    public Is type;

    /// <summary>
    /// Compare value
    /// </summary>
    public int value;

    /// <summary>
    /// value is the left-hand side. AtLeast accepts compareValue &gt;= value, so value 3 accepts 3
    /// and 5. The divisibility cases need a non-zero value. An unlisted type gives false.
    /// </summary>
    public bool Evaluate(int compareValue)
    {
        switch (type)
        {
            case Is.Exactly:
                return value == compareValue;
            case Is.AtLeast:
                return value <= compareValue;
            case Is.AtMost:
                return value >= compareValue;
            case Is.DivisibleBy:
                return compareValue % value == 0;
            case Is.NotDivisibleBy:
                return compareValue % value != 0;
        }

        return false;
    }
}
