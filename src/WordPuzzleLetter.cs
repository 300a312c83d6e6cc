/*
 * Per-letter puzzle state that DeviceC_Words writes and reads to colour each letter.
 */
using UnityEngine;
using UnityEngine.UI;

public class WordPuzzleLetter : MonoBehaviour
{
    public bool correct;
    public Text text;

    public DeviceC_Words.ColorPairs colors;

    public float secretLocation;
    public float period;
}
