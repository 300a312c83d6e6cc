/*
 * Animates a fax machine and its paper onto and off the screen to show a message with an optional
 * signature. ShowFax fills a paper through LetterHandler and then runs one of two flows. The fax
 * flow raises the machine and feeds the paper slowly, with a way to skip. The letter-only flow
 * flies the paper in quickly. RemoveFax slides the paper up and can lower the machine. The show
 * flows wait until the shared isTweening flag is false, and IsFaxPaperOnScreenAndNotMoving reports
 * that flag. The static skipClick counter is raised by SkipCurrent and polled during the slow
 * feed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FaxHandler : MonoBehaviour
{
    /// <summary>
    /// Only whether this is non-zero matters; the fax flow resets it to 0.
    /// </summary>
    private static int skipClick = 0;

    public AudioSource faxAudio;

    public Image faxMachine;
    public AnimationCurve letterOutCurve;
    public AnimationCurve letterInCurve;
    public AnimationCurve letterFlyInCurve;
    public LetterHandler letterHandler;
    FaxLetter currentFaxLetter;

    public bool shouldAutoAdjustForSignature = false;

    Vector3 faxMachineStartPos;
    Vector3 letterStartPos;

    public int paperStartY = 0;

    bool isTweening = false;

    Coroutine normalTweenPaperIn = null;
    public static void SkipCurrent()
    {
        skipClick++;
    }

    private void Awake()
    {
        faxMachineStartPos = faxMachine.transform.localPosition;
        // The first letter type's position is the base position for every paper type.
        letterStartPos = letterHandler.letterTypes[0].transform.localPosition;
    }

    public YieldInstruction ShowFax(EventData data)
    {

        // This overload passes the translated text through as is, without the leading line break
        // the string overload can add.
        return StartCoroutine(DoShowFaxFlow(data.text.Translation(), data.secondaryText.Translation(), data.speaker.paperType));
    }

    public YieldInstruction ShowFax(string message, string signature, EventSpeaker.PaperType paperType = EventSpeaker.PaperType.TheStructureLong, bool letterOnly = false)
    {
        // Adds a leading line break when the message has none or its first one is past index 30.
        // "Hi\nthere" is left alone, while a 40-character single line gets "\n" in front.
        if (message.IndexOf('\n') == -1 || message.IndexOf('\n') > 30)
        {
            message = "\n" + message;
        }

        if (letterOnly)
        {
            return StartCoroutine(DoShowLetterFlow(message, signature, paperType));
        }
        else
        {
            return StartCoroutine(DoShowFaxFlow(message, signature, paperType));
        }
    }

    IEnumerator DoShowFaxFlow(string message, string signature, EventSpeaker.PaperType paperType = EventSpeaker.PaperType.TheStructureLong)
    {
        // A new show does not start while another flow still has isTweening set.
        yield return new WaitWhile(() => isTweening);

        skipClick = 0;

        SetUpPaper(message, signature, paperType);

        // The shift applies only when the flag is set, the signature is non-empty and the paper is
        // a long type. It then moves the paper 36 units up and the machine 36 units down.
        var autoAdjust = shouldAutoAdjustForSignature && !string.IsNullOrEmpty(signature) && (paperType == EventSpeaker.PaperType.TheStructureLong || paperType == EventSpeaker.PaperType.PlainLong);
        var paperFinalPosition = autoAdjust ? letterStartPos + new Vector3(0, 36) : letterStartPos;
        var machineFinalPosition = autoAdjust ? faxMachineStartPos + new Vector3(0, -36) : faxMachineStartPos;

        isTweening = true;

        // The machine animates in when it is hidden or when its whole-number height differs from
        // the target, so a machine already in place is left alone.
        if (!faxMachine.gameObject.activeInHierarchy || (int)faxMachine.transform.localPosition.y != (int)machineFinalPosition.y)
        {
            if (!faxMachine.gameObject.activeInHierarchy)
            {
                // A hidden machine starts 80 units below its rest position so that it slides up
                // into view.
                faxMachine.transform.localPosition = faxMachineStartPos + new Vector3(0, -80);
            }

            AudioHandler.Instance.stamp1.Play();
            AudioHandler.Instance.stamp2.Play();
            faxMachine.gameObject.SetActive(true);
            yield return faxMachine.TweenLocalPosition(faxMachine.transform.localPosition, machineFinalPosition, 0.3f);
            yield return new WaitForSeconds(0.5f);
        }

        currentFaxLetter.gameObject.SetActive(true);
        faxAudio.Play();
        // The 5-second tween runs on the letter object; its onComplete clears normalTweenPaperIn,
        // which ends the loop below.
        normalTweenPaperIn = currentFaxLetter.TweenLocalPosition(letterStartPos + new Vector3(0, paperStartY), paperFinalPosition, 5, curve: letterInCurve, onComplete: () => normalTweenPaperIn = null);
        // Reset after the machine stage, so clicks made while the machine rises do not skip the
        // paper feed.
        skipClick = 0;

        while (normalTweenPaperIn != null)
        {
            yield return null;

            if (skipClick != 0)
            {
                // On a skip, the slow feed is stopped on the letter, and the rest of the distance
                // is covered in 0.5 seconds from wherever the paper is.
                currentFaxLetter.StopCoroutine(normalTweenPaperIn);
                yield return currentFaxLetter.TweenLocalPosition(currentFaxLetter.transform.localPosition, paperFinalPosition, 0.5f, curve: letterInCurve, onComplete: () => normalTweenPaperIn = null);
                normalTweenPaperIn = null;
            }
        }

        faxAudio.Stop();

        isTweening = false;
    }

    IEnumerator DoShowLetterFlow(string message, string signature, EventSpeaker.PaperType paperType = EventSpeaker.PaperType.TheStructureLong)
    {
        yield return new WaitWhile(() => isTweening);

        SetUpPaper(message, signature, paperType);

        isTweening = true;

        // The machine is placed 80 units below its rest position before it is activated.
        faxMachine.transform.SetLocalYPossition(faxMachineStartPos.y -80);
        faxMachine.gameObject.SetActive(true);
        currentFaxLetter.gameObject.SetActive(true);

        AudioHandler.Instance.pageTurn.Play();

        // The paper ends 80 units above its base position instead of at the fax flow's final
        // position.
        yield return currentFaxLetter.TweenLocalPosition(letterStartPos + new Vector3(0, paperStartY), letterStartPos + new Vector3(0, 80), 1, curve: letterFlyInCurve);

        yield return null;

        isTweening = false;
    }

    private void SetUpPaper(string message, string signature, EventSpeaker.PaperType paperType = EventSpeaker.PaperType.TheStructureLong)
    {
        currentFaxLetter = letterHandler.SetUpPaper(message, signature, paperType);
    }

    public void ShowFaxLetterForDebugOnly(string message, string signature, EventSpeaker.PaperType paperType = EventSpeaker.PaperType.TheStructureLong)
    {
        SetUpPaper(message, signature, paperType);

        faxMachine.gameObject.SetActive(true);
        currentFaxLetter.gameObject.SetActive(true);
    }

    public void HideFaxLetterDebugOnly()
    {
        faxMachine.gameObject.SetActive(false);
        currentFaxLetter?.gameObject?.SetActive(false);
    }

    public YieldInstruction RemoveFax(bool removeMachine = true)
    {
        return StartCoroutine(DoRemoveFax(removeMachine));
    }

    IEnumerator DoRemoveFax(bool removeMachine = true)
    {
        isTweening = true;
        AudioHandler.Instance.pageTurn.Play(0.66f);

        if (removeMachine)
        {
            AudioHandler.Instance.stamp1.Play();
            AudioHandler.Instance.stamp3.Play();
            // This tween is not awaited, so it runs alongside the paper's one-second exit.
            faxMachine.TweenLocalPosition(faxMachine.transform.localPosition, faxMachineStartPos + new Vector3(0, -80), 1, curve: AnimationCurve.EaseInOut(0, 0, 1, 1));
        }

        // The paper moves 360 units up in world space.
        yield return currentFaxLetter.TweenPosition(currentFaxLetter.transform.position, currentFaxLetter.transform.position + new Vector3(0, 360), 1, curve: letterOutCurve);
        if (removeMachine)
            faxMachine.gameObject.SetActive(false);


        currentFaxLetter.gameObject.SetActive(false);

        isTweening = false;
    }

    public bool IsFaxPaperOnScreenAndNotMoving
    {
        get
        {
            // True only while a letter has been set up, is active in the hierarchy and no flow
            // holds isTweening.
            return currentFaxLetter != null && currentFaxLetter.gameObject.activeInHierarchy && !isTweening;
        }
    }
}
