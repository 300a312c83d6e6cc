/*
 * Asset holding one Color that converts implicitly to that Color.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class ColorData : ScriptableObject
{
    public Color color;
    public static implicit operator Color(ColorData data)
    {
        return data.color;
    }
}
