/*
 * Runs a memory task on a patient's eye. Each task picks a random rhythm of four short or long
 * blinks and a sequence of three symbols, drawn from a per-task set of three sprites. A looping
 * coroutine blinks the main eye to that rhythm and shows the symbol for each position as the eye
 * reopens. Meanwhile the player cycles three smaller choice eyes through the same sprite set.
 * SubmitChoice stops the loop, compares the choices with the sequence, records success or failure
 * and schedules NextTask. Invoke delays count from the moment of each call, so timed steps overlap
 * rather than chain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceA_Eye : Device
{
    [Header("Configuration")]
    public bool useRythm;
    public bool useSymbols;
    public bool changePossibleSymbolsEachTask;

    [Header("Components set in inspector")]
    public Image tubes;
    public Image skin;

    public Image eyeBall;
    public Image eyeLid;

    public Image pupilSymbolDisplay;
    public Image[] chosenPupilSymbolDisplays;
    public Image[] chosenPupilSymbolEyeLids;

    public Sprite empty;
    public Sprite[] allPupilSymbols;
    /// <summary>
    /// Three sprites, all different within a task, drawn from allPupilSymbols by
    /// SetPossibleSymbols; chosen and correct symbols are indices into this array.
    /// </summary>
    Sprite[] possiblePupilSymbolsThisTask = new Sprite[NUMBER_OF_POSSIBLE_SYMBOLS];

    /// <summary>
    /// Correct index (0 to 2) for each of the three choice eyes. It stays null until the first task
    /// with useSymbols, which is why every read of it is guarded by that flag.
    /// </summary>
    int[] correctPupilSymbols;
    int[] chosenPupilSymbols;
    /// <summary>
    /// One entry per blink of the main eye, where true means long. With useRythm off it keeps its
    /// Awake value of all false, four short blinks.
    /// </summary>
    bool[] correctRythm;

    const int NUMBER_OF_POSSIBLE_SYMBOLS = 3;
    const float TIME_UNIT_LENGTH = 0.15f;
    const int NUMBER_OF_BLINKS = 4;
    float timeOfLastOperation;

    void Awake()
    {
        tubes.fillAmount        = 0;
        correctRythm            = new bool[NUMBER_OF_BLINKS];
        chosenPupilSymbols      = new int[NUMBER_OF_POSSIBLE_SYMBOLS];

        // Chooses the symbol set once here; later tasks redraw it only when
        // changePossibleSymbolsEachTask is set.
        SetPossibleSymbols();

        infoScreen.SetActive(false);
    }
    void OnEnable()
    {
        eyeBall.material        = null;
        skin.color              = Patient.Get().data.skinColor;

        GameDataManager.Instance.SetTimePaused(false);
        controls.interactable = false;

        DoIntroAnimation();
        this.Invoke(NextTask, 0.3f);
    }
    void Update()
    {

    }
    public void NextTask()
    {

        // If the patient's symptoms rule the device out, no task is generated and the controls
        // keep their current state.
        if (!data.AllowedWithCurrentSymptoms())
            return;


        if (useRythm)
            GenerateCorrectRythm();
        if (useSymbols)
            GenerateCorrectPupilSymbols();

        ClearAllSymbols();
        DoNewTaskAnimation();

        // SetPupilSymbol receives each blink's position, so the eye shows the correct symbols in
        // turn.
        StartCoroutine(DoMainEyeAnimation(SetPupilSymbol));
        controls.interactable = true;
    }
    void SetPossibleSymbols()
    {
        List<Sprite> pool = new List<Sprite>(allPupilSymbols);
        // Draws without replacement: each pick is removed from the pool, so the three sprites
        // differ. allPupilSymbols must hold at least three sprites, or the pool runs empty before
        // the last pick.
        for (int i = 0; i < possiblePupilSymbolsThisTask.Length; i++)
        {
            int randomIndex = Random.Range(0, pool.Count);
            possiblePupilSymbolsThisTask[i] = pool[randomIndex];
            pool.RemoveAt(randomIndex);
        }
    }
    void GenerateCorrectPupilSymbols()
    {
        if (changePossibleSymbolsEachTask) SetPossibleSymbols();

        correctPupilSymbols = new int[NUMBER_OF_POSSIBLE_SYMBOLS];
        for (int i = 0; i < correctPupilSymbols.Length; i++)
        {
            correctPupilSymbols[i] = Random.Range(0, NUMBER_OF_POSSIBLE_SYMBOLS);
        }
        // Keeps the first two positions different by shifting the second by 1 or 2, modulo 3. For
        // example, if both are 2, adding 2 gives 4, which wraps to 1. The third position may still
        // repeat either one.
        if (correctPupilSymbols[0] == correctPupilSymbols[1])
        {
            correctPupilSymbols[1] += Random.Range(1, NUMBER_OF_POSSIBLE_SYMBOLS);
            correctPupilSymbols[1] %= NUMBER_OF_POSSIBLE_SYMBOLS;
        }
    }
    void GenerateCorrectRythm()
    {
        correctRythm = new bool[NUMBER_OF_BLINKS];
        for (int i = 0; i < correctRythm.Length; i++)
        {
            correctRythm[i] = Random.value < 0.5f;
        }

        int longBlinkCount = 0;
        foreach (var isLong in correctRythm)
        {
            if (isLong)
                longBlinkCount++;
        }
        // An all-long or all-short rhythm gets one random blink flipped, so every rhythm mixes
        // both kinds; four shorts become three shorts and one long.
        if (longBlinkCount == NUMBER_OF_BLINKS || longBlinkCount == 0)
        {
            int elementToSwitch = Random.Range(0, NUMBER_OF_BLINKS);
            correctRythm[elementToSwitch] = !correctRythm[elementToSwitch];
        }


    }
    public void ChangeSymbolChoice(int index)
    {
        // While a choice eye's lid is shown, during a blink or after a failure, presses on that
        // eye are ignored.
        if (chosenPupilSymbolEyeLids[index].gameObject.activeInHierarchy) return;

        Debug.Log("ChangeSymbolChoice: " + index);
        SetEyeOnCooldown();


        // Cycles the index 0, 1, 2, 0. After ClearAllSymbols the index is 0 but the display is
        // empty, so the first press shows the set's second sprite.
        chosenPupilSymbols[index] = (chosenPupilSymbols[index] + 1) % NUMBER_OF_POSSIBLE_SYMBOLS;
        chosenPupilSymbolDisplays[index].sprite = possiblePupilSymbolsThisTask[chosenPupilSymbols[index]];
        Debug.Log("possiblePupilSymbolsThisTask: " + possiblePupilSymbolsThisTask.Length);

        BlinkChoiceEye(index, TIME_UNIT_LENGTH, 0);
    }
    public void SubmitChoice()
    {
        eyeBall.material = null;

        // An empty display means some choice eye is still unset. The submit then only plays the
        // end animation, and the main eye loop keeps running.
        bool currentlyChoosingASymbol = false;
        foreach (var symbolDisplay in chosenPupilSymbolDisplays)
        {
            if (symbolDisplay.sprite == empty)
            {
                currentlyChoosingASymbol = true;
            }
        }

        if (currentlyChoosingASymbol)
        {
            DoEndAnimation();
            return;
        }

        OnExecutionFlowStarted();
        controls.interactable = false;
        // Stops the rhythm loop so the main eye no longer blinks during the result; NextTask
        // starts a fresh loop.
        StopAllCoroutines();

        bool correct = true;
        if (useSymbols)
        {
            for (int i = 0; i < chosenPupilSymbols.Length; i++)
            {
                if (chosenPupilSymbols[i] != correctPupilSymbols[i])
                {
                    correct = false;
                }
            }
        }

        Debug.Log("correct? : " + correct);

        if (correct)
        {
            DoEndAnimation();
            this.Invoke(() => AudioHandler.Instance.completed.Play(1f, 1f), 0.25f);
            this.Invoke(AddSuccesStats, 1f);
        }
        else
        {
            DoEndAnimation();
            this.Invoke(CloseAllEyes, 1f);
            this.Invoke(AddFailStats, 1f);
        }

        // The next task comes 3s after a right answer and 1s after a wrong one; in both cases
        // stats are added at 1s.
        this.Invoke(NextTask, correct ? 3 : 1);
    }
    void SetPupilSymbol(int index)
    {
        if (useSymbols)
        {
            // The rhythm has four blinks but the sequence has only three positions, so the fourth
            // blink clears the pupil. The highlight material stays on until CloseEye removes it at
            // the next blink.
            if (index < correctPupilSymbols.Length)
            {
                pupilSymbolDisplay.sprite = possiblePupilSymbolsThisTask[correctPupilSymbols[index]];
                eyeBall.material = MainUIHandler.Instance.highlightedMaterial;
            }
            else
            {
                pupilSymbolDisplay.sprite = empty;
            }
        }
    }
    void ClearAllSymbols()
    {
        for (int i = 0; i < chosenPupilSymbols.Length; i++)
        {
            chosenPupilSymbols[i] = 0;
        }
        pupilSymbolDisplay.sprite = empty;
        chosenPupilSymbolDisplays[0].sprite = empty;
        chosenPupilSymbolDisplays[1].sprite = empty;
        chosenPupilSymbolDisplays[2].sprite = empty;
    }

    void OpenEye()
    {
        Patient.Get().face.eyes.isBlinking = false;
        eyeLid.enabled = false;
    }
    void CloseEye()
    {
        eyeBall.material = null;

        AudioHandler.Instance.eye.Play(1f, 1f);
        Patient.Get().face.eyes.isBlinking = true;
        eyeLid.enabled = true;
    }
    void SetCoiceEyeOpen(int index, bool open)
    {
        // An active lid object means that choice eye is closed.
        this.chosenPupilSymbolEyeLids[index].gameObject.SetActive(!open);
    }
    /// <summary>
    /// Both timers count from the call, so duration is the moment the eye reopens, not how long it
    /// stays closed after delay.
    /// </summary>
    void BlinkChoiceEye(int index, float duration = 0.15f, float delay = 0)
    {
        this.Invoke(() => SetCoiceEyeOpen(index, false), delay);
        this.Invoke(() => SetCoiceEyeOpen(index, true), duration);
    }
    void CloseAllEyes()
    {
        CloseEye();

        // The choice lids stay shown, which blocks ChangeSymbolChoice until DoNewTaskAnimation
        // reopens them.
        SetCoiceEyeOpen(0, false);
        SetCoiceEyeOpen(1, false);
        SetCoiceEyeOpen(2, false);
    }
    void SetEyeOnCooldown()
    {
        timeOfLastOperation = Time.time;
    }

    void DoIntroAnimation()
    {
        for (int i = 0; i < chosenPupilSymbolDisplays.Length; i++)
        {
        }

        infoScreen.SetActive(true);
        mount.MountToPatient(0.4f);
        // Once the tubes tween completes, the main eye opens 0.1s later.
        this.Tween(p => tubes.fillAmount = p, 0.5f, 0.5f, playbackMode: TweenExtension.PlaybackMode.Forward, onComplete: () =>
        {
            this.Invoke(OpenEye, 0.10f);
        });
    }
    IEnumerator DoMainEyeAnimation(System.Action<int> onBlink)
    {
        // Times in seconds: a short blink lasts 0.15 and a long one 0.6, and the eye stays open
        // 0.3 after either. A rhythm of long, short, short, long makes a round of 1.2 + 0.9 + 0.45
        // + 0.45 + 0.9 = 3.9s.
        var shortBlink = new WaitForSeconds(TIME_UNIT_LENGTH);
        var shortWait = new WaitForSeconds(TIME_UNIT_LENGTH * 2f);
        var longBlink = new WaitForSeconds(TIME_UNIT_LENGTH * 4f);
        var longWait = new WaitForSeconds(TIME_UNIT_LENGTH * 2f);
        float finalWaitingTime = 1.2f;

        WaitForSeconds waitForNextRound = new WaitForSeconds(finalWaitingTime);

        // Repeats until StopAllCoroutines is called in SubmitChoice, OnTreatmentEnded or Decouple.
        while (true)
        {
            yield return waitForNextRound;
            for (int i = 0; i < correctRythm.Length; i++)
            {
                var isLong = correctRythm[i];

                var blinkTime = isLong ? longBlink : shortBlink;
                var waitTime = isLong ? longWait : shortWait;

                CloseEye();
                yield return blinkTime;
                // Called while the eye is still closed, so the new symbol is already in place when
                // it reopens.
                onBlink.Invoke(i);
                OpenEye();
                yield return waitTime;
            }
        }
    }
    void DoNewTaskAnimation()
    {
        BlinkChoiceEye(0, TIME_UNIT_LENGTH, 0);
        BlinkChoiceEye(1, TIME_UNIT_LENGTH, 0);
        BlinkChoiceEye(2, TIME_UNIT_LENGTH, 0);
        // The main eye reopens at the same moment as the choice eyes.
        this.Invoke(OpenEye, TIME_UNIT_LENGTH);
    }
    void DoEndAnimation()
    {
        OpenEye();    
        float waitingTime = 0.1f;
        // Closes each choice eye for 0.1s in turn: eye 0 from 0.1 to 0.2s, eye 1 from 0.2 to 0.3s,
        // eye 2 from 0.3 to 0.4s.
        this.Invoke(() => SetCoiceEyeOpen(0, false), waitingTime * 1);
        this.Invoke(() => SetCoiceEyeOpen(0, true), waitingTime * 2);

        this.Invoke(() => SetCoiceEyeOpen(1, false), waitingTime * 2);
        this.Invoke(() => SetCoiceEyeOpen(1, true), waitingTime * 3);

        this.Invoke(() => SetCoiceEyeOpen(2, false), waitingTime * 3);
        this.Invoke(() => SetCoiceEyeOpen(2, true), waitingTime * 4);
    }
    public override void OnDeviceRemoved()
    {
        ClearAllSymbols();
        Patient.Get().face.eyes.isBlinking = false;
        infoScreen.SetActive(false);
        controls.interactable = false;
        tubes.fillAmount = 0;
        gameObject.SetActive(false);
    }
    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
        // The eyes close only when the patient has no health left.
        if (Patient.Get().stats.healthPoints <= 0)
        {
            CloseAllEyes();
        }
    }
    public override void Decouple()
    {
        StopAllCoroutines();
        base.Decouple();
        // Captured before the tween so the drain starts from the fill level at decoupling and ends
        // at zero.
        float currentTubesFill = tubes.fillAmount;
        this.Tween(p =>
        {
            tubes.fillAmount = Mathf.Lerp(currentTubesFill, 0, p);
        }, 0.3f, 0);
    }
}
