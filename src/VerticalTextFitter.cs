using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shrinks a Text to its rect height each LateUpdate in stages: line spacing, font size, blank
/// lines, line breaks, then trailing sections. Each stage acts only while the text is still too
/// tall. Text edits are permanent.
/// </summary>
public class VerticalTextFitter : MonoBehaviour
{
    Text textDisplay;
    public bool controlLineSpacing = true;

    public bool controlTextSize;

    public bool cutSection;

    public bool removeNewLines;

    public bool truncateContent;

    void Start()
    {
        textDisplay = GetComponent<Text>();
        // Overflow lets preferredHeight measure the whole text rather than the clipped part.
        textDisplay.verticalOverflow = VerticalWrapMode.Overflow;
    }
    void LateUpdate()
    {
        if (controlLineSpacing)
        {
            // reduces line spacing if the text is to long for the panel height
            if (LocalizedFontHandler.IsHighRessLanguage)
            {
                while (textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
                {
                    // Steps of .05 with a floor of .85. For example, 1.0 goes to .95, then .9,
                    // then is set to .85.
                    if (textDisplay.lineSpacing <= .9f)
                    {
                        textDisplay.lineSpacing = .85f;
                        break;
                    }
                    textDisplay.lineSpacing -= .05f;
                }
            }
            else
            {
                while (textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
                {
                    // Steps of .1 with a floor of 1.
                    if (textDisplay.lineSpacing <= 1.1f)
                    {
                        textDisplay.lineSpacing = 1;
                        break;
                    }
                    textDisplay.lineSpacing -= .1f;
                }
            }
        }
        if (controlTextSize)
        {
            // reduces font size if the text is to long for the panel height
            while (textDisplay.fontSize > 8 && textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
            {
                if (LocalizedFontHandler.IsHighRessLanguage)
                {
                    textDisplay.fontSize -= 2;
                    if (controlLineSpacing)
                    {
                        // Keeps line spacing from dropping below normalLineSpacing while the size
                        // shrinks.
                        textDisplay.lineSpacing = Mathf.Max(LocalizedFontHandler.normalLineSpacing, textDisplay.lineSpacing);
                    }
                }
                else
                {
                    textDisplay.fontSize -= 8;
                }
            }
        }
        if (removeNewLines)
        {
            // removes empty lines if the text is still too long for the panel height
            if (textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
            {
                textDisplay.text = textDisplay.text.Replace("\n\n", "\n");
            }
        }
        if (removeNewLines)
        {
            // removes linebreak if the text is still too long for the panel height
            if (textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
            {
                textDisplay.text = textDisplay.text.Replace("\n", " ");
            }
        }
        if (cutSection)
        {
            // cuts section between linebreaks if the text is still too long for the panel height
            while (textDisplay.preferredHeight > textDisplay.rectTransform.rect.height)
            {
                int lastIndex = textDisplay.text.LastIndexOf("\n\n");
                // A result of 0 or -1 stops the loop, so the first section is always kept.
                if (lastIndex <= 0)
                {
                    break;
                }
                textDisplay.text = textDisplay.text.Substring(0, lastIndex);
            }
        }
    }
}
