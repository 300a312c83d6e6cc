/*
 * Switches a sprite between two preset colors, for example from UI or animation events.
 */
using UnityEngine;

public class SpriteColorChange : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    public Color color1;
    public Color color2;

    public void SetColor1()
    {
        SetColor(color1);
    }

    public void SetColor2()
    {
        SetColor(color2);
    }

    public void SetColor(Color color)
    {
        // Does nothing when no renderer is assigned.
        if (spriteRenderer)
        {
            spriteRenderer.color = color;
        }
    }
}
