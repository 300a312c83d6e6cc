/*
 * Plays a radial fill-out on an Image and then starts the listed follow-up elements, forming a
 * chain of intro elements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MindScannersMazeIntroElement : MonoBehaviour {
    bool hasBegun;
    public List<MindScannersMazeIntroElement> startTheseOnComplete;

    public void Begin() {
        // hasBegun makes each element run only once, even when several others list it.
        if (hasBegun) return;
        hasBegun = true;

        Image img = GetComponent<Image>();

        // Grows with the element's larger side, so 360 units gives 2.
        float scale = Mathf.Max((transform as RectTransform).rect.width, (transform as RectTransform).rect.height) / 180f;

        this.Tween(delegate (float p) { img.fillAmount = 1 - p; }, scale, 0f, null, TweenExtension.PlaybackMode.Forward, null, null, StartChildren);
    }

    void StartChildren() {
        foreach (var child in startTheseOnComplete) {
            child.Begin();
        }
    }
}
