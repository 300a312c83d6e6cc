using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simulates a text type field like UnityEngines Text or TMPro's TextMeshPro. This will handle localization to a text component
/// </summary>
public class LocalizeTextField : MonoBehaviour
{
    public Text text;

    private void Awake()
    {
        // Replaces the authored text with its Translation once, in Awake. Nothing here reruns it
        // when the language changes.
        text.text = text.text.Translation();
    }
}
