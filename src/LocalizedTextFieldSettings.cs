using UnityEngine;

/// <summary>
/// This component can be used to specify additional settings for each text component that modifies the texts visuals.
/// </summary>
public class LocalizedTextFieldSettings : MonoBehaviour
{
    /// <summary>
    /// If the settings are specific to a certain language
    /// </summary>
    public OptionalString languageSpecific;

    /// <summary>
    /// If a specific line spacing should be applied
    /// </summary>
    public OptionalFloat lineSpacing;

    /// <summary>
    /// If a specific offset should be applied for the texts height position
    /// </summary>
    public OptionalFloat yAdjustment;

    /// <summary>
    /// If a specific fontsize should be applied
    /// </summary>
    public OptionalInt fontSize;
}
