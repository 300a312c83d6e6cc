/*
 * Fills the symptom bar from the current patient on enable: the point count, one icon per possible
 * symptom part when the patient has points and is declared insane, and special-type symbols when
 * the patient has symptoms of those types. The DrawAttention methods start blink coroutines that
 * toggle the GameObjects on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SymptomInfoBar : MonoBehaviour
{
    public Image frame;

    [SerializeField] Text amountText;
    int totalPointsLeft;
    int stepDist = 28;

    [SerializeField] List<Image> symptomDisplays;
    [SerializeField] Image bombSymbolDisplay;
    [SerializeField] Image icecubeSymbolDisplay;
    [SerializeField] Image electriggerSymbolDisplay;

    public ColorData iconColor;

    public void OnEnable()
    {
        // With no patient, the bar keeps whatever it showed before.
        if (GameDataManager.Instance.currentPatient == null) { return; }
        totalPointsLeft = GameDataManager.Instance.currentPatient.symptomPoints;
        amountText.text = totalPointsLeft.ToString();

        PatientStats currentPatient = GameDataManager.Instance.currentPatient;

        // Every icon is hidden and retinted first, so icons from a previous patient don't remain.
        foreach (var symImg in symptomDisplays)
        {
            symImg.enabled = false;
            symImg.color = iconColor;
        }
        if (currentPatient.symptomPoints > 0)
        {

            if (currentPatient.declaredInsane)
            {
                // Icons are filled by position, so symptomDisplays must have at least as many
                // entries as PossibleSymptomParts.
                for (int i = 0; i < currentPatient.PossibleSymptomParts.Count; i++)
                {
                    symptomDisplays[i].enabled = true;
                    symptomDisplays[i].sprite = currentPatient.PossibleSymptomParts[i].icon9x9;
                }
            }
        }

        var specialTypesInfo = currentPatient.specialSymptomTypesInfo;
        // These set the Image's enabled flag, while blinking toggles the GameObject, so a symbol
        // disabled here stays hidden during a blink.
        bombSymbolDisplay.enabled = specialTypesInfo.hasBoms && currentPatient.hasSymptoms;
        icecubeSymbolDisplay.enabled = specialTypesInfo.hasIcecubes && currentPatient.hasSymptoms;
        electriggerSymbolDisplay.enabled = specialTypesInfo.hasElectriggers && currentPatient.hasSymptoms;
    }

    public YieldInstruction DrawAttentionToSymptoms()
    {
        return StartCoroutine(DoDrawAttention());
    }
    public YieldInstruction DrawAttentionToSpecialSymptoms()
    {
        return StartCoroutine(DoDrawAttention(true));
    }

    /// <summary>
    /// With the defaults, the effect runs 3 blinks of about 1/6 s off and 1/6 s on, roughly 1 s in
    /// total. When numberOfEffects is above 1, each later round waits delayBetweenEffects first,
    /// e.g. 2 s.
    /// </summary>
    IEnumerator DoDrawAttention(bool special = false, int numberOfBlinksPerEfect = 3, int numberOfEffects = 1, float blinkDuration = 0.25f, float delayBetweenEffects = 2.0f)
    {
        var shortWait = new WaitForSeconds(0.16666f);
        for (int j = 0; j < numberOfEffects; j++)
        {
            if (j != 0)
            {
                yield return new WaitForSeconds(delayBetweenEffects);
            }
            for (int i = 0; i < numberOfBlinksPerEfect; i++)
            {
                if (special)
                {
                    // Only the three special symbols blink; the count text and symptom icons stay
                    // visible.
                    bombSymbolDisplay.gameObject.SetActive(false);
                    icecubeSymbolDisplay.gameObject.SetActive(false);
                    electriggerSymbolDisplay.gameObject.SetActive(false);
                    yield return shortWait;
                    bombSymbolDisplay.gameObject.SetActive(true);
                    icecubeSymbolDisplay.gameObject.SetActive(true);
                    electriggerSymbolDisplay.gameObject.SetActive(true);
                    yield return shortWait;
                }
                else
                {
                    // Hides the symptom icons and the count text together, then shows them again
                    // after the short wait.
                    symptomDisplays.Map(s => s.gameObject.SetActive(false));
                    amountText.gameObject.SetActive(false);
                    yield return shortWait;
                    symptomDisplays.Map(s => s.gameObject.SetActive(true));
                    amountText.gameObject.SetActive(true);

                    yield return shortWait;
                }
            }
        }
    }
}
