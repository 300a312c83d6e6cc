/*
 * Pairs a serializable value with an isSet flag and converts implicitly to bool and to the wrapped
 * type. The closed subclasses give each payload type a fixed, non-generic type.
 */
using UnityEngine;
using System;

[Serializable]
public class OptionalValue<T>
{
	public bool isSet;
	public T value;

    public OptionalValue()
    {
    }

    public OptionalValue(bool isSet, T value)
    {
        this.isSet = isSet;
        this.value = value;
    }

    /// <summary>
    /// Reads only isSet, so an instance is true even when value is default. Converting a null
    /// instance throws.
    /// </summary>
    public static implicit operator bool(OptionalValue<T> optionalValue)
    {
        return optionalValue.isSet;
    }

    /// <summary>
    /// Returns value whether or not isSet is true.
    /// </summary>
    public static implicit operator T(OptionalValue<T> optionalValue)
    {
        return optionalValue.value;
    }
}

[Serializable]
public class OptionalBool : OptionalValue<bool>
{ }

[Serializable]
public class OptionalInt : OptionalValue<int>
{ }

[Serializable]
public class OptionalFloat : OptionalValue<float>
{ }

[Serializable]
public class OptionalRect : OptionalValue<Rect>
{ }

[Serializable]
public class OptionalRange : OptionalValue<Range>
{ }

[Serializable]
public class OptionalString : OptionalValue<string>
{ }

[Serializable]
public class OptionalFaceExpression : OptionalValue<Face.Expression>
{ }

[Serializable]
public class OptionalEvent : OptionalValue<EventData>
{ }

[Serializable]
public class OptionalSprite : OptionalValue<Sprite>
{ }
