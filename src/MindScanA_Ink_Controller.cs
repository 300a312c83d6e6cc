/*
 * Runs the ink-blot test device. On enable it mounts the device and, once the mount finishes,
 * starts a task coroutine. The coroutine may play a one-time tutorial, then picks a random
 * association, shows its image, has the patient speak it, and reveals three shuffled answer
 * buttons. SubmitChoice scores the pick through InkTestScoreModule and costs time on wrong
 * answers. It then ends the examination, on running out of time or reaching three points, or
 * schedules the next task. For the mutant patient at one point, a scripted flow replaces the task,
 * breaks the device and leaves the patient.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MindScanA_Ink_Controller : Device {
    // Functional
    MindScanA_Ink_Display display;
    public TextChoiceButton[] choices;
    private PatientData patientData;
    private Association currentTask;

    [SerializeField] private EventData tutorial;
    [SerializeField] private EventData mutantApologisesForBreakingDevice;
    [SerializeField] private EventData mutantFreaksOut;
    [SerializeField] private SimpleSpriteAnimationWithAudio brokenControllerEffect;
    [SerializeField] private GameObject brokenDevice;
    [SerializeField] private GameObject brokenScreen;
    [SerializeField] private Association disruptiveImage;

    private const Priority SPEECH_PRIORITY = Priority.High;
    private Coroutine brokenScreenRoutine;

    private void Awake() {
        // OnEnable relies on this display to receive the mount cast to MindScanMount. A mount of
        // another type gives the display null.
        display = infoScreen.GetComponent<MindScanA_Ink_Display>();
    }

    void OnEnable() {
        brokenDevice.SetActive(false);
        brokenScreen.SetActive(false);
        OnDeviceAdded();
        display.mount = mount as MindScanMount;
        currentTask = null;
        patientData = GameDataManager.Instance.currentPatient.data;
        infoScreen.SetActive(true);
        infoScreen.gameObject.SetActive(true);
        // NewTask is the mount's completion callback, so the first task starts only after the 0.5
        // second mount tween.
        mount.MountToPatient(0.5f, NewTask);
        display.TurnOffPicture();
    }

    private void Update() {
    }

    void NewTask() {
        StartCoroutine(DoNewTaskFlow());
    }

    private IEnumerator DoNewTaskFlow() {
        // Controls stay locked while the task is staged and are unlocked only after all three
        // buttons have activated.
        controls.interactable = false;
        foreach (TextChoiceButton button in choices) {
            button.Deactivate();
            button.button.overrideSprite = null;
        }
        display.TurnOffPicture();
        yield return new WaitForSeconds(0.25f);
        Patient.Get().ClearSpeechText(SPEECH_PRIORITY);
        yield return new WaitForSeconds(0.25f);

        if (!tutorial.IsSeenByPlayer()) {
            tutorial.MarkSeenByPlayer();
            // With a null association the display keeps its previous colours.
            display.CreateNewImage(null);
            yield return new WaitForSeconds(0.5f);
            yield return Patient.Get().Speak(tutorial.text.Translation(), tutorial.setMood, SPEECH_PRIORITY, 1000f);
            yield return MainUIHandler.Instance.WaitForButtonClicked(Texts.OK, false);
            MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
            yield return new WaitForSeconds(0.5f);
        }
        // The association is picked after the tutorial, so the tutorial never uses it.
        currentTask = patientData.GetRandomAnswer();

        // This branch can be taken only while the mutant's one-time event is unseen and the score
        // is exactly 1. currentTask is set but never shown, and yield break leaves the buttons
        // inactive and controls locked.
        if (Patient.Get().data == PatientManager.Instance.theMutant &&
            !mutantFreaksOut.IsSeenByPlayer() &&
            InkTestScoreModule.Get().currentPoints == 1) {

            display.CreateNewImage(disruptiveImage);
            yield return new WaitForSeconds(0.5f);
            yield return DoMutantBreakingFlow();
            yield break;
        }

        display.CreateNewImage(currentTask);
        yield return new WaitForSeconds(0.5f);
        yield return Patient.Get().Speak(currentTask.text.Translation(), currentTask.mood, SPEECH_PRIORITY, 1000f);

        // The right answer is shuffled in among the two wrong ones. The loop fills exactly three
        // buttons, so choices needs at least three.
        List<string> choiceTexts = new List<string>();
        choiceTexts.Add(currentTask.rightChoice.Translation());
        choiceTexts.Add(currentTask.wrongChoice1.Translation());
        choiceTexts.Add(currentTask.wrongChoice2.Translation());
        choiceTexts.ShuffleInPlace();
        for (int i = 0; i < choiceTexts.Count; i++) {
            choices[i].value = choiceTexts[i];
        }
        yield return new WaitForSeconds(0.2f);
        // Each button shows its normal sprite as an override while it appears. All overrides are
        // cleared only after controls become interactable.
        choices[0].button.overrideSprite = choices[0].button.normalSprite;
        AudioHandler.Instance.mindscanWordAppearSound.Play();
        yield return choices[0].Activate();
        yield return new WaitForSeconds(0.2f);
        choices[1].button.overrideSprite = choices[1].button.normalSprite;
        yield return choices[1].Activate();
        yield return new WaitForSeconds(0.2f);
        choices[2].button.overrideSprite = choices[2].button.normalSprite;
        yield return choices[2].Activate();
        controls.interactable = true;
        choices[0].button.overrideSprite = null;
        choices[1].button.overrideSprite = null;
        choices[2].button.overrideSprite = null;
    }

    private IEnumerator DoMutantBreakingFlow() {
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
        yield return MainUIHandler.Instance.eventHandler.DoActivateEvent(mutantFreaksOut);
        // Input regions are disabled here and set the same way again after leaving the examination
        // and patient, and once more a frame later.
        MainUIHandler.Instance.SetInputRegions(false, false, false);
        MainUIHandler.Instance.SetScreenPermanentlyShaking(1);
        brokenDevice.SetActive(true);
        brokenScreen.SetActive(true);
        brokenControllerEffect.gameObject.SetActive(true);
        brokenControllerEffect.Resume();

        // The handle is kept so the flicker can be stopped once the apology event has finished.
        brokenScreenRoutine = StartCoroutine(DoBrokenScreen());

        yield return new WaitForSeconds(1f);
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
        MainUIHandler.Instance.SetScreenPermanentlyShaking(0);
        yield return MainUIHandler.Instance.eventHandler.DoActivateEvent(mutantApologisesForBreakingDevice);
        StopCoroutine(brokenScreenRoutine);
        yield return MainUIHandler.Instance.screenShutter.Close();
        yield return new WaitForSeconds(1f);

        brokenControllerEffect.gameObject.SetActive(false);
        MainUIHandler.Instance.LeaveExamination(false);
        MainUIHandler.Instance.midRightSlimPanel.ShowNothing();
        MainUIHandler.Instance.LeavePatient();
        MainUIHandler.Instance.SetInputRegions(false, false, false);
        yield return null;
        MainUIHandler.Instance.SetInputRegions(false, false, false);
    }

    private IEnumerator DoBrokenScreen() {
        display.TurnOffPicture();
        yield return new WaitForSeconds(0.1f);

        // The loop only ends through StopCoroutine. Every 0.1 to 0.5 seconds there is a 20% chance
        // the shutter closes and reopens one frame later.
        while(true) {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
            if (MathUtils.Chance(0.2f)) {
                MainUIHandler.Instance.screenShutter.Close();
                yield return null;
                MainUIHandler.Instance.screenShutter.Open();
            }
        }
    }

    public void SubmitChoice(int i) {
        controls.interactable = false;
        choices[i].button.overrideSprite = choices[i].button.hoverSprite;
        // Correctness is decided by comparing translated strings, so any choice whose text equals
        // the right answer's translation counts as right.
        bool correct = choices[i].value == currentTask.rightChoice.Translation();
        var evaluationFlashingDelay = 0.6f;

        // The score's sound and lamp come 1.6 seconds later, one second after the 0.6 second flash
        // delay starts the button flashing.
        InkTestScoreModule.Get().RecordResult(correct, evaluationFlashingDelay + 1f);

        if (correct)
        {
            choices[i].SetEvaluationSprite(true, true, evaluationFlashingDelay);
        }
        else 
        {
            for (int j = 0; j < choices.Length; j++)
                choices[j].SetEvaluationSprite(j == i, false, evaluationFlashingDelay);

            // Time cost is 10 plus 5 times the difficulty scalar; a scalar of 2 costs 20.
            GameDataManager.Instance.PassTime(10 + GameDataManager.Instance.DifficultyScalar * 5);
            // When time has run out, the failure screen and OnTreatmentEnded both follow after 2
            // seconds. The return skips the win check and the next task.
            if (GameDataManager.Instance.currentTime <= 0)
            {
                    this.Invoke(() => {
                        MainUIHandler.Instance.resultScreen.ShowPostExaminationResult(false);
                    }, 2f);
                    this.Invoke(OnTreatmentEnded, 2f);
                    return;
            }
        }

        // RecordResult has already updated the score, so this check sees the answer just given.
        if (InkTestScoreModule.Get().HasEnoughPointsToWin()) {
            StartCoroutine(DoExaminationEndedSuccesfullyFlow());
            return;
        }

        // The next task starts after 2.5 seconds, after the roughly 1.3 second flash has finished.
        this.Invoke(NewTask, 2.5f);
    }

    IEnumerator DoExaminationEndedSuccesfullyFlow() {
        yield return new WaitForSeconds(2f);
        AudioHandler.Instance.completed.Play();
        yield return new WaitForSeconds(1.5f);
        yield return MainUIHandler.Instance.screenShutter.Close();
        // OnTreatmentEnded closes the shutter again before the success result is shown.
        OnTreatmentEnded();
        MainUIHandler.Instance.resultScreen.ShowPostExaminationResult(true);
    }

    private void OnDisable() {
        Patient.Get().ClearSpeechText(SPEECH_PRIORITY);
        display.TurnOffPicture();
        infoScreen.gameObject.SetActive(false);
        // Disabling the device also runs the full treatment-ended cleanup.
        OnTreatmentEnded();
    }

    public override void OnTreatmentEnded() {

MainUIHandler.Instance.screenShutter.Close();
        foreach (TextChoiceButton button in choices) {
            button.Deactivate();
            button.button.overrideSprite = null;
        }
        Decouple();
        display.TurnOffPicture();
        infoScreen.SetActive(false);
        MainUIHandler.Instance.examinationPanel.SetActive(false);
    }

    public override void OnDeviceRemoved() {
        infoScreen.gameObject.SetActive(false);
    }

    public override void Decouple()
    {
        // base.Decouple runs only while the mount is active in the hierarchy.
        if (mount.gameObject.activeInHierarchy)
            base.Decouple();
    }
}
