/*
 * Light therapy device played as a series of control subtasks. On enable it mounts to the patient,
 * then picks a target count of subtasks and hands out one at a time, chosen from five task
 * objects. Each control callback checks whether its control belongs to the current task. If not,
 * it fails the whole round; if it does, the task itself decides between completion and failure.
 * Completion fills the progress bar and either starts the next subtask after 0.5 s or, at the
 * target count, runs the success flow. Success and failure both end by starting a new round
 * through NextTask. The controls' interactable flag doubles as the lock that stops repeated
 * failures and input between subtasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceG_Light : Device
{
    public AudioInfo subtaskCompletedAudio;
    /// <summary>
    /// Null between subtasks, so any control change in that gap fails the round, unless the
    /// controls are already locked.
    /// </summary>
    LightDeviceTask currentTask;

    public Text taskTextDisplay;

    public Image progressBar;

    public Slider frequencySlider;
    public Text frequencyText;
    /// <summary>
    /// Factor between the frequency slider value and the number shown; slider value 3 is displayed
    /// as 15,000.
    /// </summary>
    public const int frequencyScalar = 5000;

    public UIToggle[] typeButtons;

    public List<UIToggle> faceButtons;
    public AudioInfo facecButtonOnAudio;
    public AudioInfo facecButtonOffAudio;

    public UIKnob rythmKnob;
    public Image[] rythmSettings;

    public Slider powerSwitch;

    public Image BulbOn;
    public Image BulbOnSpillLight;

    public LightDeviceTaskSetFrequency setFrequency;
    public LightDeviceTaskSetType setLightType;
    public LightDeviceTaskSetRythm setRythm;
    public SetFaceButton setFaceButton;
    public TogglePower togglePower;

    List<LightDeviceTask> allPossibleTasks;

    [HideInInspector]
    public int targetNumberOfSubtasks;
    [HideInInspector]
    public int currentNumberOfCompletedSubtasks;

    private void Awake()
    {
        // The list order does not matter, since NextSubTask picks from it at random.
        allPossibleTasks = new List<LightDeviceTask>() { setFrequency, setLightType, setRythm, setFaceButton, togglePower };
    }

    private void Start()
    {
        SetUpRythmSection();
    }

    private void OnEnable()
    {
        progressBar.fillAmount = 0;

        // this needs to be set on enable, since changes in size of the treated patient may have happened between enables.
        mount.transform.SetYPossition(Mathf.RoundToInt(Patient.Get().GetComponent<RectTransform>().offsetMax.y + 102f));

        // Controls stay locked until the first subtask is given, after a delay of 1 s when the
        // device suits the current symptoms and 2 s otherwise.
        mount.MountToPatient();
        infoScreen.gameObject.SetActive(true);
        taskTextDisplay.text = "";
        controls.interactable = false;
        this.Invoke(NextTask, data.WorksWithTheCurrentSymptomsInSymptomBar() ? 1 : 2);
    }

    void NextTask()
    {
        // Example: with more than 3 correct uses and 45 money, the integer division adds 2 for a
        // target of 5; with 100 money it reaches 8 and is capped at 6; with 3 or fewer correct
        // uses it stays 3.
        targetNumberOfSubtasks = 3;
        if (NumberOfCorrectUses() > 3)
        {
            targetNumberOfSubtasks += GameDataManager.Instance.GetCurrentMoney() / 20;
            targetNumberOfSubtasks = Mathf.Min(targetNumberOfSubtasks, 6);
        }
        currentNumberOfCompletedSubtasks = 0;
        progressBar.fillAmount = 0;
        NextSubTask();
    }

    void NextSubTask()
    {
        LightDeviceTask task = null;
        // Forcing the power switch takes priority over the face-button rule, and both take
        // priority over the random pick.
        if (ShouldForceTurnOndDeviceSubtask())
        {
            task = togglePower;
        }
        // never let the player set (no) face
        else if (currentNumberOfCompletedSubtasks == 1 && faceButtons.TrueForAll(b => !b.IsOn))
        {
            task = setFaceButton;
        }
        else
        {
            // The random pick can repeat the previous task type.
            task = allPossibleTasks.RandomElement();
        }

        controls.interactable = true;

        currentTask = task;
        currentTask.SetUp();

        // The task text is written into the display letter by letter while the controls are
        // already usable.
        StartCoroutine(TextUtils.WriteOutLetters(taskTextDisplay, currentTask.GetTranslatedTaskText()));
    }

    public bool ShouldForceTurnOndDeviceSubtask()
    {
        // && binds tighter than ||. The switch is forced on when the device has never been used
        // correctly and is off, or when it rounds to off at the third subtask or the last one.
        // Example: with a target of 5 and 4 completed, an off switch forces this task.
        return NumberOfCorrectUses() == 0 && powerSwitch.value == 0 ||
            (currentNumberOfCompletedSubtasks == 2 || targetNumberOfSubtasks - currentNumberOfCompletedSubtasks == 1) && Mathf.RoundToInt(powerSwitch.value) == 0;
    }

    public void OnSubTaskCompleted()
    {
        // Locking first means DoFailFlow ignores any control changes made until the next subtask
        // unlocks the controls.
        controls.interactable = false;

        currentNumberOfCompletedSubtasks++;
        float currentProgressFillAmount = progressBar.fillAmount;
        this.Tween((p) =>
        {
            // Example: the bar eases over 1 s from its current fill to 2/5 = 0.4 after the second
            // of five subtasks; the float cast avoids integer division to 0.
            progressBar.fillAmount = Mathf.Lerp(currentProgressFillAmount, ((float)currentNumberOfCompletedSubtasks) / targetNumberOfSubtasks, p);
        }, 1f);
        subtaskCompletedAudio.Play();
        taskTextDisplay.text = "";

        if (currentNumberOfCompletedSubtasks == targetNumberOfSubtasks)
        {
            HandleSuccess();
            return;
        }

        currentTask = null;
        // currentTask is cleared before the 0.5 s gap, so nothing can be completed twice.
        this.Invoke(() => NextSubTask(), 0.5f);
    }

    public void HandleSuccess()
    {
        StartCoroutine(DoSuccessFlow());
    }

    public IEnumerator DoSuccessFlow()
    {
        OnExecutionFlowStarted();

        controls.interactable = false;
        AudioHandler.Instance.completed.Play();
        yield return new WaitForSeconds(0.5f);

        AddSuccesStats();
        // The pause before a new round is 2.5 s when the device suits the current symptoms and 4.5
        // s otherwise.
        yield return new WaitForSeconds(data.WorksWithTheCurrentSymptomsInSymptomBar() ? 2.5f : 4.5f);

        NextTask();
    }

    public void HandleFail()
    {
        StartCoroutine(DoFailFlow());
    }

    public IEnumerator DoFailFlow()
    {
        // Only the first failure while the controls are open counts; later signals, such as
        // continued slider drags, stop here without adding fail stats again.
        if(!controls.interactable)
        {
            yield break;
        }
        controls.interactable = false;

        AddFailStats();

        yield return new WaitForSeconds(1.5f);

        NextTask();
    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded()
    {
        // Stops this component's running flows so no new round starts after the treatment.
        StopAllCoroutines();
    }

    private void Update()
    {
        // Refreshed every frame with the slider scaled by frequencyScalar and grouped digits,
        // matching the task text.
        frequencyText.text = string.Format("{0:n0}", frequencySlider.value * frequencyScalar);
    }

    public void OnFrequencyChanged(float value)
    {
        if(currentTask != setFrequency)
        {
            HandleFail();
        }
        else
        {
            // While dragging, the task is told with false and ignores it; only the release below
            // checks the step.
            setFrequency.OnControlsChanged(false);
        }
    }

    public void OnFrequencySliderLetGo()
    {
        if(currentTask != setFrequency)
        {
            HandleFail();
        }
        else
        {
            setFrequency.OnControlsChanged(true);
        }
    }

    public void OnTypeButtonClicked(UIToggle button)
    {
        if (currentTask != setLightType)
        {
            HandleFail();
        }
        else
        {
            // Passes which of the three type buttons was clicked as a tuple of flags, in
            // typeButtons order.
            setLightType.OnControlsChanged((button == typeButtons[0], button == typeButtons[1], button == typeButtons[2]));
        }
    }

    public void OnFaceButtonClicked(int index)
    {
        // The click sound follows the toggle state whether or not this was the expected control.
        if(faceButtons[index].IsOn)
        {
            facecButtonOnAudio.Play();
        }
        else
        {
            facecButtonOffAudio.Play();
        }

        if (currentTask != setFaceButton)
        {
            HandleFail();
        }
        else
        {
            setFaceButton.OnControlsChanged(index);
        }
    }

    public void OnFaceButtonClicked(UIToggle button)
    {
        OnFaceButtonClicked(faceButtons.IndexOf(button));
    }

    public void OnRythmChanged(int step)
    {
        // Lamps follow the knob before the task check, so they also update on a wrong move.
        UpdateRythmLampsVisuals();

        if (currentTask != setRythm)
        {
            HandleFail();
        }
        else
        {
            setRythm.OnControlsChanged(false);
        }
    }

    void UpdateRythmLampsVisuals()
    {
        // Switches every lamp off, then lights the one at the knob's current step; rythmSettings
        // needs an entry for each step.
        rythmSettings.Map(i => i.enabled = false);
        rythmSettings[rythmKnob.currentStep].enabled = true;
    }

    public void OnRythmKnobLetGo()
    {
        if (currentTask != setRythm)
        {
            HandleFail();
        }
        else
        {
            setRythm.OnControlsChanged(true);
        }
    }

    public void OnPowerToggle(float value)
    {
        // The bulb follows the switch even when the toggle fails the round.
        SetBulbOn(value != 0);

        if (currentTask != togglePower)
        {
            HandleFail();
        }
        else
        {
            togglePower.OnControlsChanged();
        }
    }

    // cant rotate a rounded slider, so I had to do it this way
    void SetUpRythmSection()
    {
        rythmKnob.value = 0;
        // The 90 degree turn pairs with knob value 0 as the starting pose.
        rythmKnob.transform.eulerAngles = new Vector3(0, 0, 90);
        UpdateRythmLampsVisuals();
    }

    public void SetBulbOn(bool value)
    {
        BulbOn.gameObject.SetActive(value);
        BulbOnSpillLight.gameObject.SetActive(value);
    }

    public override Mount FindMountForCurrentPatient()
    {
        // Always the serialized mount, whichever patient is treated.
        return mount;
    }
}
