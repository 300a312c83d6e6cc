using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One paper style; LetterHandler selects it by type.
/// </summary>
public class FaxLetter : MonoBehaviour
{
    public EventSpeaker.PaperType type;
    public Text primaryTextBox;
    public Text secondaryTextBox;
}
