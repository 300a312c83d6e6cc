/*
 * Runs a blink puzzle in which an eyelid image closes for long or short blinks and, in symbol
 * mode, shows a pupil symbol between blinks. The player copies the rhythm with note buttons, the
 * symbols with symbol buttons, or both. NewTask makes new hidden answers for the enabled modes and
 * starts AnimateEye. SubmitRythm stops the animation, compares the player's choices with the
 * answers, tints the camera background green or red, and passes NewTask to Invoke with a 2-second
 * delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class BlinkDevicePrototype : MonoBehaviour
{
    public bool useRythm;
    public bool useSymbols;

    public Image eyeLid;

    public int numberOfBlinks = 4;

    public Text pupilSymbolText;
    private string[] pupilSymbols = new string[] { "o", "x", "+", "~", "$" };

    /// <summary>
    /// Holds one symbol per gap between blinks, so there are numberOfBlinks − 1 entries, each an
    /// index into pupilSymbols.
    /// </summary>
    private int[] correctPupilSymbols;
    private int[] chosenPupilSymbols;

    public Text[] symbolTexts;
    public Text[] noteTexts;

    private float timeUnitLength = 0.15f;

    /// <summary>
    /// A true value is a long blink. When useRythm is off, this keeps the all-false array from
    /// Start, so AnimateEye plays only short blinks.
    /// </summary>
    private bool[] correctRythm;


    /// <summary>
    /// Every entry starts as true, which is a long note.
    /// </summary>
    private bool[] chosenRythm;

    const string longNoteSymbol = "--";
    const string shortNoteSymbol = "-";

    void Start()
    {

        for (int i = 0; i < noteTexts.Length; i++)
        {
            // Shows only the first numberOfBlinks note slots and the first numberOfBlinks − 1
            // symbol slots, and hides the rest.
            noteTexts[i].transform.parent.gameObject.SetActive(useRythm && i < numberOfBlinks);
        }

        for (int i = 0; i < symbolTexts.Length; i++)
        {
            symbolTexts[i].transform.parent.gameObject.SetActive(useSymbols && i < numberOfBlinks - 1);
        }

        correctRythm = new bool[numberOfBlinks];
        chosenRythm = new bool[numberOfBlinks];
        for (int i = 0; i < chosenRythm.Length; i++)
        {
            chosenRythm[i] = true;
        }


        chosenPupilSymbols = new int[numberOfBlinks-1];

        eyeLid.enabled = false;

        this.Invoke(NewTask, 0f);
    }

    /// <summary>
    /// With t = 0.15 s, a short blink is closed for 0.15 s and then open for 0.3 s, and a long
    /// blink is closed for 0.6 s and then open for 0.3 s. Each round waits 0.9 s before the eye
    /// opens and 0.9 s more before the first blink.
    /// </summary>
    IEnumerator AnimateEye()
    {
        Debug.Log("AnimateEye ! ! !");
        pupilSymbolText.text = "";

        float t = timeUnitLength;

        var shortBlink = new WaitForSeconds(t * 1f);
        var shortWait = new WaitForSeconds(t * 2f);
        var longBlink = new WaitForSeconds(t * 4f);
        var longWait = new WaitForSeconds(t * 2f);
        float waitBetweenRounds = t * 6f;
        var waitForNextRound = new WaitForSeconds(waitBetweenRounds);

        while (true)
        {
            yield return waitForNextRound;


            OpenEye();
            // Passing numberOfBlinks is past the last symbol index, so the pupil stays blank while
            // the eye first opens.
            SetPupilSymbol(correctRythm.Length);


            yield return waitForNextRound;


            for (int i = 0; i < correctRythm.Length; i++)
            {
                var note = correctRythm[i];
                var blinkTime =  shortBlink;
                var waitTime = shortWait;

                if (note)
                {
                     blinkTime = longBlink;
                    waitTime = longWait;
                }

                CloseEye();

                yield return blinkTime;
                // After blink i the pupil shows symbol i, and after the last blink it shows
                // nothing again.
                SetPupilSymbol(i);
                OpenEye();
                yield return waitTime;
                
            }
            
        }
    }

    void SetPupilSymbol(int index)
    {
        if (useSymbols)
        {


            if (index < correctPupilSymbols.Length)
            {
                pupilSymbolText.text = pupilSymbols[correctPupilSymbols[index]];
            }
            else
            {
                pupilSymbolText.text = "";
            }
        }
    }

    public void NewTask()
    {

        if (useRythm)
        {
            GenerateCorrectRythm();
        }

        if (useSymbols)
        {
            GenerateCorrectPupilSymbols();
        }

        
        StartCoroutine(AnimateEye());
        GetComponent<CanvasGroup>().interactable = true;
    }

    void GenerateCorrectPupilSymbols()
    {
        correctPupilSymbols = new int[numberOfBlinks - 1];
        for (int i = 0; i < correctPupilSymbols.Length; i++)
        {
            correctPupilSymbols[i] = UnityEngine.Random.Range(0 , pupilSymbols.Length);
        }
    }

    /// <summary>
    /// Each note is long with a chance of one half. If all notes come out the same, one random note
    /// is flipped, so for 2 or more blinks the pattern mixes long and short.
    /// </summary>
    void GenerateCorrectRythm()
    {
        correctRythm = new bool[numberOfBlinks];
        for (int i = 0; i < correctRythm.Length; i++)
        {
            correctRythm[i] = UnityEngine.Random.value < 0.5f;
        }

        int countTrues = 0;
        foreach (var note in correctRythm)
        {
            if (note)
                countTrues++;
        }

        if (countTrues == numberOfBlinks || countTrues == 0)
        {
            int index = UnityEngine.Random.Range(0, numberOfBlinks);
            correctRythm[index] = !correctRythm[index];
        }
    }

    public void ChangeNote(int index)
    {

        chosenRythm[index] = !chosenRythm[index];

        noteTexts[index].text = chosenRythm[index] ? longNoteSymbol : shortNoteSymbol;
    }

    public void ChangePupilSymbol(int index)
    {
        ProtectEye();
        // Cycles through the five symbols, wrapping from the last back to the first.
        chosenPupilSymbols[index] = (chosenPupilSymbols[index] + 1) % pupilSymbols.Length;
        symbolTexts[index].text = (pupilSymbols[chosenPupilSymbols[index]]);
    }

    /// <summary>
    /// Restarts the animation from the beginning; the eye stays closed through the new round's
    /// first 0.9 s wait.
    /// </summary>
    void ProtectEye()
    {
        StopAllCoroutines();
        CloseEye();
        StartCoroutine(AnimateEye());
    }


    public void SubmitRythm()
    {
        // Input stays locked until the next NewTask turns it back on.
        GetComponent<CanvasGroup>().interactable = false;
        StopAllCoroutines();
        CloseEye();
        bool allCorrect = true;

        // Modes that are turned off are not checked, so with both modes off every submission
        // counts as correct.
        if (useSymbols)
        {
            for (int i = 0; i < chosenPupilSymbols.Length; i++)
            {
                if (chosenPupilSymbols[i] != correctPupilSymbols[i])
                {
                    allCorrect = false;
                }
            }
        }


        if (useRythm)
        {
            for (int i = 0; i < chosenRythm.Length; i++)
            {
                if (correctRythm[i] != chosenRythm[i])
                {
                    allCorrect = false;
                }
            }
        }

        if (allCorrect)
        {
            FindObjectOfType<Camera>().backgroundColor = (Color.green);
        }
        else
        {
            FindObjectOfType<Camera>().backgroundColor = (Color.red);

        }

        Debug.Log("correct? : " + allCorrect);



        this.Invoke(NewTask , 2f);

    }

    void CloseEye()
    {
        eyeLid.enabled = true;
    }

    void OpenEye()
    {
        eyeLid.enabled = false;
    }


    void Update()
    {

    }


}
