/*
 * A choice button holding an answer string. Deactivate clears its text and disables it. Activate
 * shows the value in upper case and enables it. SetEvaluationSprite runs a short flash sequence on
 * the button's override sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextChoiceButton : MonoBehaviour {
    public UIButton button;
    public Text textDisplay;
    public string value;
    public Sprite correctSprite;
    public Sprite incorrectSprite;

    void Start() {
        Deactivate();
    }

    public void Deactivate() {
        button.interactable = false;
        textDisplay.text = "";
        button.overrideSprite = null;
    }

    public IEnumerator Activate() {
        button.interactable = true;
        // value must be non-null, because ToUpper is called on it.
        textDisplay.text = value.ToUpper();
        yield return null;
    }

    /// <summary>
    /// Returns the Coroutine so a caller can wait for the flash.
    /// </summary>
    public Coroutine SetEvaluationSprite(bool chosen, bool correct, float delay = 1f) {
        return StartCoroutine(DoChosenFlow(chosen, correct, delay));
    }

    /// <summary>
    /// After delay, it alternates between the result sprite and either the hover sprite (chosen) or
    /// none, three times at 0.14 second steps. It ends on hover or none 0.7 seconds after the
    /// delay.
    /// </summary>
    private IEnumerator DoChosenFlow(bool chosen, bool correct, float delay = 1f) {
        const float FLASHING_INTERVAL = 0.14f;
        yield return new WaitForSeconds(delay);
        button.overrideSprite = correct ? correctSprite : incorrectSprite;
        yield return new WaitForSeconds(FLASHING_INTERVAL);
        button.overrideSprite = chosen ? button.hoverSprite : null;
        yield return new WaitForSeconds(FLASHING_INTERVAL);
        button.overrideSprite = correct ? correctSprite : incorrectSprite;
        yield return new WaitForSeconds(FLASHING_INTERVAL);
        button.overrideSprite = chosen ? button.hoverSprite : null;
        yield return new WaitForSeconds(FLASHING_INTERVAL);
        button.overrideSprite = correct ? correctSprite : incorrectSprite;
        yield return new WaitForSeconds(FLASHING_INTERVAL);
        button.overrideSprite = chosen ? button.hoverSprite : null;
    }
}
