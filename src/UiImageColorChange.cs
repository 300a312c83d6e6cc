/*
 * Switches a UI image between two preset colors, red and white unless changed in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiImageColorChange : MonoBehaviour
{
    public Image image;

    public Color color1 = Color.red;
    public Color color2 = Color.white;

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
        // Does nothing when no image is assigned.
        if (image)
        {
            image.color = color;
        }
    }
}
