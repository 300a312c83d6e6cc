/*
 * Runs a rhythm-only blink puzzle. A hidden pattern of four long or short notes is played by
 * closing and opening the eyelid image, and the player toggles each note's length to match it.
 * SubmitRythm checks all four notes, logs the result, and passes NewTask to Invoke with a 2-second
 * delay; NewTask makes a new pattern and restarts the animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class BlinkRythmDevicePrototype : MonoBehaviour
{
    public Image eyeLid;

    public Text[] noteTexts;

    const int numberOfNotes = 4;
    private bool[] correctRythm;
    private bool[] chosenRythm;

    const string longNoteSymbol = "--";
    const string shortNoteSymbol = "-";

    void Start()
    {
        // The player's notes start as all false, which means short.
        chosenRythm = new bool[numberOfNotes];
        eyeLid.enabled = false;
        NewTask();
    }

    /// <summary>
    /// With t = 0.15 s, a long note is closed for 0.45 s and open for 0.45 s, and a short note is
    /// closed for 0.15 s and open for 0.3 s. There is a 0.9 s pause between rounds.
    /// </summary>
    IEnumerator AnimateEye()
    {
        float t = 0.15f;

        var shortBlink = new WaitForSeconds(t * 1f);
        var shortWait = new WaitForSeconds(t * 2f);
        var longBlink = new WaitForSeconds(t * 3f);
        var longWait = new WaitForSeconds(t * 3f);
        var waitForNextRound = new WaitForSeconds(t * 6f);

        while (true)
        {
            yield return waitForNextRound;

            foreach (var note in correctRythm)
            {
                if (note)
                {
                    CloseEye();
                    yield return longBlink;
                    OpenEye();
                    yield return longWait;
                }
                else
                {
                    CloseEye();
                    yield return shortBlink;
                    OpenEye();
                    yield return shortWait;
                }
            }
        }
    }


    public void NewTask()
    {
        // The pattern must exist before AnimateEye reads it, and that read happens after the first
        // 0.9 s wait.
        GenerateCorrectRythm();
        StartCoroutine(AnimateEye());

        Debug.Log("rythm: " + string.Join(", ", correctRythm));
        GetComponent<CanvasGroup>().interactable = true;
    }

    /// <summary>
    /// If all four random notes match, one is flipped, so each pattern mixes long and short notes.
    /// </summary>
    void GenerateCorrectRythm()
    {
        correctRythm = new bool[numberOfNotes];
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

        if (countTrues == numberOfNotes || countTrues == 0)
        {
            int index = UnityEngine.Random.Range(0, numberOfNotes);
            correctRythm[index] = !correctRythm[index];
        }
    }

    public void ChangeNote(int index)
    {

        chosenRythm[index] = !chosenRythm[index];

        noteTexts[index].text = chosenRythm[index] ? longNoteSymbol : shortNoteSymbol;
    }


    public void SubmitRythm()
    {
        GetComponent<CanvasGroup>().interactable = false;
        StopAllCoroutines();
        // Leaves the eye open and locks input until NewTask runs again.
        OpenEye();

        bool allCorrect = true;
        for (int i = 0; i < chosenRythm.Length; i++)
        {
            if (correctRythm[i] != chosenRythm[i])
            {
                allCorrect = false;
            }
        }

        Debug.Log("correct? : " + allCorrect);

        this.Invoke(NewTask, 2f);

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
