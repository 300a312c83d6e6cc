/*
 * Shrinks a Text's font every frame until its unwrapped width fits its rect or the size is 8 or
 * less. It steps by 2 for high-resolution languages and by 8 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalTextFitter : MonoBehaviour
{
    private Text textDisplay;


    private void Start()
    {
        textDisplay = GetComponent<Text>();
        // Overflow mode makes preferredWidth the single-line width that the loop compares.
        textDisplay.horizontalOverflow = HorizontalWrapMode.Overflow;
    }

    private void LateUpdate()
    {
        while(textDisplay.fontSize > 8 && textDisplay.preferredWidth > textDisplay.rectTransform.rect.width)
        {
            if (LocalizedFontHandler.IsHighRessLanguage)
            {
                textDisplay.fontSize -= 2;
            }
            else
            {
                textDisplay.fontSize -= 8;
            }
        }
    }
}
