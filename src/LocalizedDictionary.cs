using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main class for localization handling.
/// Usage of use SetUpLanguage to setup dictionaries and LocalizeText for translation.
/// </summary>
public class LocalizedDictionary : MonoBehaviour
{
    /// <summary>
    /// ID for the language that requires no translation nor localization files, your onmost original text
    /// </summary>
    public const string originalLanguageID = "en";

    private static Dictionary<string, string> currentDictionary;

    /// <summary>
    /// Used to collect all localized strings into a single table for translation
    /// </summary>
    public static string Localize(string originalText)
    {
        Debug.Log("trying to find localization for: " + originalText);
        return "not yet implemented.";
    }

    /// <summary>
    /// Translates a single string. This will also return the original string if no translation is found
    /// </summary>
    public static string Translate(string originalText)
    {

        // The original language needs no lookup. For any other ID, SetUpLanguage built
        // currentDictionary before it set currentLanguageID.
        if (currentLanguageID == originalLanguageID)
            return originalText;

        // The \r is removed before lookup, so texts with CRLF or LF line endings find the same
        // row.
        string compatableKey = NormalizeKey(originalText);

        currentDictionary.TryGetValue(compatableKey, out var translatedText);

        // A missing or empty translation falls back to the original text.
        if (!string.IsNullOrEmpty(translatedText))
        {
            return translatedText;
        }

        return originalText;
    }

    /// <summary>
    /// Set up the current language to a specific language, and synchronize all text in the game to the language
    /// </summary>
    public static void SetUpLanguage(string languageID)
    {
        // Asking for the current language, or for an ID not in the language list, does nothing.
        if (languageID == currentLanguageID)
            return;

        if (!StructuredLocalizationData.IsLanguageSupported(languageID))
            return;

        Debug.Log("Setting language: " + languageID);

        SetUpLanguage(JsonUtility.FromJson<StructuredLocalizationData>(GameDataManager.Instance.localizationData.text),languageID); 
    }

    /// <summary>
    /// Set up the current language to a specific language using a specific localizationData, and synchronize all text in the game to the language
    /// </summary>
    /// <param name="localizationData">The localization data to use instead of using the loaded localization table</param>
    public static void SetUpLanguage(StructuredLocalizationData localizationData, string currentLanguageID)
    {
        // Row 0 is the header row holding the language IDs, so the column index for the language
        // is found there.
        int languageColumnNumber = new List<string>(localizationData.rows[0].translations).IndexOf(currentLanguageID);

        if (languageColumnNumber < 0)
        {
            Debug.Log("FAILED TO FIND LANGUAGE: " + currentLanguageID + ". Abort language change!");
            return;
        }

        currentDictionary = new Dictionary<string, string>();

        // Set language variable
        LocalizedDictionary.currentLanguageID = currentLanguageID;

        foreach (var line in localizationData.rows)
        {

            // Column 0 holds the original text and is the key. When keys repeat, the first row
            // wins.
            string compatableKey = NormalizeKey(line.translations[0]);

            if (!currentDictionary.ContainsKey(compatableKey))
                currentDictionary.Add(compatableKey, line.translations[languageColumnNumber]);
        }
    }

    public static string currentLanguageID = "en";

    public static string NormalizeKey(string key)
    {
        if (key == null)
            return "";
        else
            return key.Replace("\r", "");
    }
    
}
