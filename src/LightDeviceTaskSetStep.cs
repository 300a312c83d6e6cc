/*
 * Subtasks that require a stepped control, the frequency slider or the rhythm knob, to be moved to
 * a random step. SetUp records the starting step and draws a different target step between the
 * inclusive minimum and maximum. OnControlsChanged only judges when the control is released. It
 * completes the subtask at the target, leaves it open at the starting step and fails it anywhere
 * else. The instruction text shows the target step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public abstract class LightDeviceTaskSetStep : LightDeviceTaskWithSingleText
{
    protected int targetStep;
    /// <summary>
    /// Kept so that releasing the control without moving it is not counted as a failure.
    /// </summary>
    int startStep;

    public abstract int GetCurrentStep();
    public abstract int GetMaxStep();
    public abstract int GetMinStep();


    public override void SetUp()
    {
        startStep = Mathf.RoundToInt(GetCurrentStep());
        do
        {
            // Random.Range excludes its int maximum, so +1 makes the top step reachable; the loop
            // redraws until the target differs from the start, which needs at least two steps.
            targetStep = UnityEngine.Random.Range(Mathf.RoundToInt(GetMinStep()), Mathf.RoundToInt(GetMaxStep()) + 1);
        } while (targetStep == startStep);
    }

    public void OnControlsChanged(bool controlLetGo = true)
    {
        if (!controlLetGo)
        {
            return;
        }
        // Example: start 2, target 4: releasing at 4 completes, at 2 does nothing and at 3 fails
        // the round.
        if (GetCurrentStep() == targetStep)
        {
            device.OnSubTaskCompleted();
        }
        else if(GetCurrentStep() != startStep)
        {
            device.HandleFail();
        }
    }

    public override string GetTranslatedTaskText()
    {
        return taskText.text.Translation().ReplaceXParameter(targetStep + "");
    }
}

[System.Serializable]
public class LightDeviceTaskSetFrequency : LightDeviceTaskSetStep
{
    public override int GetCurrentStep()
    {
        return Mathf.RoundToInt(device.frequencySlider.value);
    }

    public override int GetMaxStep()
    {
        return Mathf.RoundToInt(device.frequencySlider.maxValue);
    }

    public override int GetMinStep()
    {
        return Mathf.RoundToInt(device.frequencySlider.minValue);
    }

    public override string GetTranslatedTaskText()
    {
        // Shows the target as the device displays it; target 3 appears as 15,000.
        return taskText.text.Translation().ReplaceXParameter(string.Format("{0:n0}", targetStep * DeviceG_Light.frequencyScalar));
    }
}

[System.Serializable]
public class LightDeviceTaskSetRythm : LightDeviceTaskSetStep
{
    public override int GetCurrentStep()
    {
        return device.rythmKnob.currentStep;
    }

    public override int GetMaxStep()
    {
        // Knob steps are indexed from 0, so the top index is one less than the step count.
        return device.rythmKnob.steps - 1;
    }

    public override int GetMinStep()
    {
        return 0;
    }
}
