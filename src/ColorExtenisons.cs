/*
 * Replaces a Graphic's alpha while keeping its red, green and blue channels.
 */
using UnityEngine;
using UnityEngine.UI;
public static class ColorExtenisons
{
    public static void SetAlpha(this Graphic graphic, float value)
    {
        graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, value);
    }
}
