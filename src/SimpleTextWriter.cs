/*
 * Types out a Text's own content. Awake stores and clears it, OnEnable starts typing if
 * playOnEnable is set, and Write replays it or a new message.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SimpleTextWriter : MonoBehaviour {
    Text text;
    [TextArea]
    string textToDisplay;
    public bool ignorePauses = true;
    public bool playOnEnable = true;

    void Awake()
    {
        text = GetComponent<Text>();
        textToDisplay = text.text;
        text.text = "";
    }

    void OnEnable()
    {
        if (playOnEnable)
            Write();
    }

    public void Write(string message = null)
    {
        if (message != null)
            textToDisplay = message;

        StartCoroutine(TextUtils.WriteOutLetters(text, textToDisplay, ignorePauses));
    }
}
