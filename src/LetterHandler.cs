/*
 * Picks and fills the paper object for a paper type after deactivating the letter types through
 * Map. The implicit conversion lets a LetterHandler stand in for its list of letter types.
 */
using System.Collections.Generic;
using UnityEngine;

public class LetterHandler : MonoBehaviour
{
    public List<FaxLetter> letterTypes;

    public static implicit operator List<FaxLetter>(LetterHandler instance) => instance.letterTypes;

    public FaxLetter SetUpPaper(EventData data)
    {
        return SetUpPaper(data.text.Translation(), data.secondaryText.Translation(), data.speaker.paperType);
    }

    internal FaxLetter SetUpPaper(string message, string signature, EventSpeaker.PaperType paperType)
    {
        letterTypes.Map(l => l.gameObject.SetActive(false));
        // Uses the first letter whose type matches.
        FaxLetter paper = letterTypes.Find(l => l.type == paperType);

        paper.primaryTextBox.text = message;

        if (!string.IsNullOrEmpty(signature))
        {
            paper.secondaryTextBox.text = signature;
        }
        else
        {
            // Clearing an empty signature keeps a previous signature from staying on the reused
            // paper.
            paper.secondaryTextBox.text = "";
        }

        return paper;
    }
}
