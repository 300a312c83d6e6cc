using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles language specific visuals adaptations like font changes
/// </summary>
public class LocalizedFontHandler
{

    /// <summary>
    /// Line spacing for non-displaying characters
    /// </summary>
    public static float normalLineSpacing
    {  
        get
        {
            if(!IsHighRessLanguage)
                return 1.33f;
            else
                return 1;
        }
      

    }

    /// <summary>
    /// Font size for normal small text
    /// </summary>
    public static int smallFontSize
    {
        get
		{
            // "zh" text is drawn at 11 rather than 8, which matches the minimum that
            // HandleTextField enforces.
            if (!IsHighRessLanguage)
                return 8;
            else
                return 11; 
        }
    }

    /// <summary>
    /// Font size for normal text of a certain size
    /// </summary>
    public static int largerFontSize
    {
        get
        {
            return 16; 
        }
    }

    /// <summary>
    /// If current language has special non-displaying characters
    /// </summary>
    public static bool IsHighRessLanguage {  get
        {
            // Only Simplified Chinese ("zh") switches to the high-res font and sizes.
            return LocalizedDictionary.currentLanguageID == simplifiedChineseID;
        } 
    }

    /// <summary>
    /// Language key for chinese simplified font
    /// </summary>
    private const string simplifiedChineseID = "zh";

    /// <summary>
    /// Checks if a language key has special non-displaying characters
    /// </summary>
    public static bool IsHighRessLanguageKey(string key)
    {
        return key == simplifiedChineseID;
    }
    

    /// <summary>
    /// Updates the texts when game has been loaded
    /// </summary>
    public static void OnGameLoaded()
    {
        if (IsHighRessLanguage)
            HandleAllSceneTexts();
    }

    /// <summary>
    /// Updates all texts under a certain gameobject
    /// </summary>
    public static void HandleAllSubTexts(MonoBehaviour parrent)
    {

        if (!IsHighRessLanguage)
            return;
        //setup all text in this scene
        Text[] texts = parrent.GetComponentsInChildren<Text>(true);

        // Includes inactive children. The font check keeps each text from being handled twice.
        // That matters because the y offsets are added to the current position and would pile up.
        foreach (var t in texts)
        {
            // If the font is still the normal font, we know it hasn't been handled yet
            if (t.font == MainUIHandler.Instance.normalTextFont)
            {
                HandleTextField(t);
            }
        }
    }

    /// <summary>
    /// Updates all texts under main ui, since it is the root scene all texts are dependent on it
    /// </summary>
    public static void HandleAllSceneTexts()
    {
        HandleAllSubTexts(MainUIHandler.Instance);
    }

    /// <summary>
    /// Updates a single text component to work on current language
    /// </summary>
    public static void HandleTextField(
        Text text)
    {

        //set the font
        text.font = MainUIHandler.Instance.highRessTextFont;

        //optinal adjustment for good clleanliness
        var localizedTextFieldSettings = text.GetComponent<LocalizedTextFieldSettings>();

        // The settings are used when the component exists and is either tied to no language or
        // tied to the current one.
        bool hasSettingsForCurrentLanguage = localizedTextFieldSettings && (!localizedTextFieldSettings.languageSpecific ||
            localizedTextFieldSettings.languageSpecific.value == LocalizedDictionary.currentLanguageID);

        //first set the custom yAdjustment mocking (what you see is what you get)
        if (hasSettingsForCurrentLanguage && localizedTextFieldSettings.yAdjustment)
        {
            text.transform.SetLocalYPossition(text.transform.localPosition.y + localizedTextFieldSettings.yAdjustment);
        }
        else //no mocking was found, do defaut YAdjustment handling with auto caps
        {
            
            text.transform.SetLocalYPossition(text.transform.localPosition.y + 1);

            //some kind of fancy auto adjustment

            TextAutoCap autoCap = text.GetComponent<TextAutoCap>();
            if (autoCap != null)
            {
                if (autoCap.type == TextAutoCap.Type.ToUpper)
                {
                    // Integer division, using the size from before the minimum of 11 is applied:
                    // size 16 adds one unit, sizes 8 to 15 add nothing, and sizes under 8 move
                    // down one.
                    text.transform.SetLocalYPossition(text.transform.localPosition.y + text.fontSize / 8 - 1);
                }
            }
            else
            {
                // A text without TextAutoCap is treated as capitalised when its first character is
                // not lowercase and its second is uppercase or a digit, such as "OK" or "A1".
                // Single characters are skipped.
                if (text.text.Length > 1)
                {
                    if (!char.IsLower(text.text[0]))
                    {
                        if (char.IsUpper(text.text[1]) || char.IsNumber(text.text[1]))
                        {
                            text.transform.SetLocalYPossition(text.transform.localPosition.y + text.fontSize / 8 - 1);
                        }
                    }
                }

            }
        }


        if (hasSettingsForCurrentLanguage && localizedTextFieldSettings.lineSpacing)
        {
            text.lineSpacing = localizedTextFieldSettings.lineSpacing;
        }
        else
        {
            // Line spacing above 1 is lowered to 1, and smaller values stay.
            text.lineSpacing = Mathf.Min(text.lineSpacing, 1);
        }


        if (hasSettingsForCurrentLanguage && localizedTextFieldSettings.fontSize)
        {
            text.fontSize = localizedTextFieldSettings.fontSize;
        }
        else
        {
            // Raises small text to 11, the same size smallFontSize gives for "zh".
            if (text.fontSize < 11)
                text.fontSize = 11;
        }


    }
}
