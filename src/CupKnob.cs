/*
 * Runs a timed knob-turning task. NewTarget picks a lamp at least two steps from the knob, and
 * SetTarget records the starting step and time, then starts a coroutine that blinks the target
 * lamp faster and faster until the task ends. Knob events and Update settle the outcome: reaching
 * the target plays the correct sounds, while overshooting, turning the wrong way or running out of
 * time is a failure. The stored callback receives the result before AbortTarget clears the target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CupKnob : MonoBehaviour {
    private int knobIndex;

    public Cup        cup;
    public UIKnob     knob;
    public List<Image>     lamps;
    public Image           completedLamp;

    public ColorData       normalLampColor;
    public ColorData       offLampColor;
    public ColorData       blinkOnLampColor;
    public ColorData       blinkOffLampColor;

    public AudioInfo       newTaskSound;
    public List<AudioInfo> correctSounds;


    public OptionalInt currentTarget = new OptionalInt();
    /// <summary>
    /// Knob step when the target was set; IsValidPosition measures both overshoot and wrong-way
    /// movement from it.
    /// </summary>
    private int        knobStepWhenTargetWasSet = 0;
    private float      timeOfLastTargetSet      = 0;
    private float      timeLimit;
    /// <summary>
    /// Limit at difficulty 1; the gap between this and timeLimit makes harder targets start out
    /// blinking faster.
    /// </summary>
    private float      maxTimeLimit             = 7f;
    private Coroutine  currentTargetBlinker;

    private System.Action<bool> onCompletedCallBack;

    private float timeOfLastKnobValueChanged = 0f;

    public float currentCorrectPitchMultiplier;

    //   ___     _    _ _
    //  | _ \_  _| |__| (_)__
    //  |  _/ || | '_ \ | / _|
    //  |_|  \_,_|_.__/_|_\__|

    public void Reset() {
        knob.TweenToZero();

        // Clearing the target stops the blinker, so it cannot relight the cup lamp after it is
        // switched off below.
        AbortTarget();
        completedLamp.color = offLampColor;
        cup.lamp.enabled = false;
    }

    public void OnCompleted() {
        AudioHandler.Instance.mindscanCorrectSound.Play();

        cup.lamp.enabled = true;
        completedLamp.color = blinkOnLampColor;
    }
    
    //  _            _              _   _           _   
    // | |   ___   __| |_  ___  _ _| |_| |_____  __| |_ 
    // | |__/ _ \ / _| ' \/ -_)| '_||  _| '_/ -_)(_-< ' \
    // |____\___/ \__|_||_\___||_|   \__|_| \___/__/_||_|

    void Start() {
        knob.OnKnobValueChanged.AddListener(OnKnobValueChanged);
        knob.yourCustomEvent.AddListener(OnKnobLetGo);
    }

    void Update() {
        // Judging only after the knob has rested 0.2 s lets the player sweep through steps on the
        // way, and still settles a held knob that is never let go.
        if (currentTarget && Time.time - timeOfLastKnobValueChanged > 0.2f) {
            if (knob.currentStep == currentTarget) {
                OnCorrectTarget();
            }
            
            if (!IsValidPosition()) {
                OnWrongTarget();    
            }
        }
    }
    
    //   __  __     _   _              _ ___         _   _           
    //  |  \/  |___| |_| |_  ___  ___| |   \ ___ ___| |_(_)_ _  __ _ 
    //  | |\/| / -_)  _| ' \/ _ \/ _ \ | |) / -_) -_)  _| | ' \/ _` |
    //  |_|  |_\___|\__|_||_\___/\___/_|___/\___\___|\__|_|_||_\__, |
    //                                                         |___/ 

    public void NewTarget(System.Action<bool> onCompleted, float difficultyScalar = 1f) {
        onCompletedCallBack = onCompleted;

        var index = 0;
        do {
            // Integer Random.Range excludes the upper bound, so the target is 1 to lamps.Count - 1
            // and never lamp 0. The loop redraws until the target is two or more steps away; with
            // the knob at 3 it rejects 2, 3 and 4.
            index = Random.Range(1, lamps.Count);
        } while (Mathf.Abs(index - knob.currentStep) < 2);

        SetTarget(index, difficultyScalar);
    }

    //  _   _
    // | | | |___ ___ _ _ ___ 
    // | |_| (_-</ -_) '_(_-<
    //  \___//__/\___|_| /__/

    private void OnKnobLetGo() {
        // Letting go without having moved since the target was set is ignored, so a touch is not a
        // miss.
        if (knob.currentStep == knobStepWhenTargetWasSet) {
            return;
        }
        if (knob.currentStep == 0) {
            // droped the knob, so the target should not respawn
            return;
        }

        if (currentTarget && knob.currentStep == currentTarget) {
            OnCorrectTarget();
            return;
        }
        
        if (!IsValidPosition()) {
            OnWrongTarget();
        }
    }
    
    /// <summary>
    /// A position is valid if the knob is no farther from the start than the target is, and no
    /// farther from the target than the start was. With start 2 and target 6 the limit is 4: step 7
    /// fails the first test (5 &gt; 4) and step 1 fails the second. Tolerance widens both limits,
    /// so with 1, step 7 passes and step 8 fails. With no target or at step 0, every position is
    /// valid.
    /// </summary>
    private bool IsValidPosition(int tolereance = 0) {
        if (currentTarget && knob.currentStep != 0) {
            if (
                Mathf.Abs(knobStepWhenTargetWasSet - knob.currentStep) > Mathf.Abs(knobStepWhenTargetWasSet - currentTarget) + tolereance
                || Mathf.Abs(knob.currentStep - currentTarget) > Mathf.Abs(knobStepWhenTargetWasSet - currentTarget) + tolereance
            ) {
                return false;
            }
        }

        return true;
    }

    private void OnCorrectTarget() {
        Debug.Log("Correct");
        correctSounds.Map((sound) => {
            sound.Play(pitchMultiplier: currentCorrectPitchMultiplier);
        });
        onCompletedCallBack?.Invoke(true);
        AbortTarget();
    }

    private void OnWrongTarget() {
        Debug.Log("Fail");
        onCompletedCallBack?.Invoke(false);
        AbortTarget();
    }

    public void AbortTarget() {
        // Stopping the blinker keeps it from repainting the old target or firing a timeout after
        // the target is cleared.
        if (currentTargetBlinker != null)
            StopCoroutine(currentTargetBlinker);

        currentTarget.isSet = false;

        UpdateLamps();
    }

    private void OnKnobValueChanged(int step) {
        UpdateLamps();
        timeOfLastKnobValueChanged = Time.time;

        // While the knob turns, one step of overshoot is allowed; the strict check happens once it
        // rests or is let go.
        if (!IsValidPosition(tolereance: 1)) {
            OnWrongTarget();
        }
    }

    private void UpdateLamps() {
        for (var i = 0; i < lamps.Count; i++) {
            // The target lamp is skipped because BlinkTargetLamp owns its color.
            if (currentTarget && i == currentTarget) {
                continue;
            }
            lamps[i].color = i <= knob.currentStep ? normalLampColor : offLampColor;
        }
    }

    private void SetTarget(int index, float difficultyScalar = 1f) {
        Debug.Log("difficultyScalar: " + difficultyScalar);

        AbortTarget();

        Debug.Log("targetSet: " + index);
        
        knobStepWhenTargetWasSet = knob.currentStep;
        
        timeOfLastTargetSet = Time.time;

        currentTarget.isSet = true;
        currentTarget.value = index;

        // For example, difficultyScalar 2 gives 3.5 s.
        timeLimit = maxTimeLimit / difficultyScalar;
        currentTargetBlinker = StartCoroutine(BlinkTargetLamp());
    }

    private System.Collections.IEnumerator BlinkTargetLamp() {
        while (currentTarget) {
            var delta = Time.time - timeOfLastTargetSet;
            if (delta > timeLimit) {
                // time ran out!
                onCompletedCallBack?.Invoke(false);
                AbortTarget();
                yield break;
            }

            // The blink half-period falls from 0.5 s toward 0.05 s. At limit 7, t is delta / 6, so
            // the period is 0.5 s at the start and 0.275 s after 3 s. At limit 3.5, t starts at
            // 3.5 / 6, giving about 0.24 s. Mathf.Lerp clamps t, so the period stays at 0.05 s
            // near the end.
            var waitTime = Mathf.Lerp(0.5f, 0.05f, (delta + (maxTimeLimit - timeLimit)) / (maxTimeLimit - 1f));
            var shortWait = new WaitForSeconds(waitTime);

            lamps[currentTarget].color = blinkOnLampColor;
            cup.lamp.enabled = true;
            // The second argument, 2 - waitTime, rises from 1.5 to 1.95 as the blinking speeds up.
            newTaskSound.Play(0.5f, 2f - waitTime);
            yield return shortWait;

            lamps[currentTarget].color = blinkOffLampColor;
            cup.lamp.enabled = false;
            yield return shortWait;
        }
    }
}
