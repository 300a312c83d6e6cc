/*
 * Runs a knob-matching task on three cups. Each round hides a target step per knob, and while
 * controls are enabled each cup's flap speed rises as its knob nears the target, so the player
 * tunes by watching the flapping. Confirming compares all knobs at once. A full match records a
 * success and starts the next round, while a miss blinks the lamps, records a fail and winds the
 * wrong knobs back to zero. Target arrays have three entries indexed alongside cupKnobs. Enabling
 * tweens wires and cups in, and Decouple tweens them out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Device_Cups2 : Device
{
    public Image wires;
    public List<CupKnob> cupKnobs;

    public int version;

    public UIButton confirmButton;

    const float maxFlapSpeed = 0.35f;


    public AnimationCurve flapDownAnimation;

    int[] maxFlappingPositions = new int[] { 11, 11, 11 };
    public List<UnityEngine.UI.Image> skinPieces;

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
        controls.interactable = false;
    }

    private void OnEnable()
    {

        // Skin animations stay hidden until the cups have slid in.
        cupKnobs.Map(knob => knob.cup.skinAnimation.gameObject.SetActive(false));

        skinPieces.Map(s => s.color = Patient.Get().data.skinColor);

        ResetAllCupKnobs();

        wires.fillAmount = 0f;
        this.Tween(p => wires.fillAmount = p, 0.5f);

        infoScreen.SetActive(true);

        MainUIHandler.Instance.SendToBack(infoScreen.transform);

        // Cups start 200 units below their rest position so TweenCupsIn can raise them to y 0.
        cupKnobs.Map(knob => knob.cup.transform.SetLocalYPossition(-200));

        if (mount != null) { mount.MountToPatient(0.6f, null); }
        TweenCupsIn();

        NewTask();
    }

    public override Mount FindMountForCurrentPatient()
    {
        return mount;
    }

    public void TweenCupsIn()
    {
        foreach (var knob in cupKnobs)
        {
            // (p-1)*200 runs from -200 to 0, and OnCupsTweenedIn is passed to each cup's tween.
            this.Tween(p =>  knob.cup.transform.SetLocalYPossition((p-1)*200), 0.4f, 0.05f, null, TweenExtension.PlaybackMode.Forward, null, null,OnCupsTweenedIn);
        }
    }
    void OnCupsTweenedIn()
    {
        cupKnobs.Map(knob => knob.cup.skinAnimation.gameObject.SetActive(true));
        AudioHandler.Instance.eye.Play(1f, 1);
    }
    public void TweenCupsOut()
    {
        cupKnobs.Map(knob => knob.cup.skinAnimation.gameObject.SetActive(false));

        foreach (var knob in cupKnobs)
        {
            // The start height is captured before the tween, so the lerp runs from wherever the
            // cup is up to 200.
            float currentCupLocation = knob.cup.transform.localPosition.y;
            this.Tween(p => knob.cup.transform.SetLocalYPossition(Mathf.Lerp(currentCupLocation, 200, p)), 0.5f);
        }
    }

    private void ResetAllCupKnobs()
    {
        foreach (var cupKnob in cupKnobs)
        {
            cupKnob.Reset();
        }
    }

    private void NewTask()
    {
        StartCoroutine(DoTaskFlow());
    }

    IEnumerator DoTaskFlow()
    {
        controls.interactable = true;


        foreach (var cupKnob in cupKnobs)
        {
            float currentFlapAmplitude = cupKnob.cup.flapAmplitude;
            // Amplitude returns to 1 from wherever the previous commit left it.
            this.Tween(p => cupKnob.cup.SetFlapAmplitude(Mathf.Lerp(currentFlapAmplitude, 1f, p)), 1f);
        }
        cupKnobs.Map(ck => ck.cup.lamp.enabled = false);

        // The first round ever uses one of two fixed target sets. Later rounds draw random steps,
        // and since Random.Range excludes its int upper bound, targets are 5 to 11 before three
        // correct uses and 4 to 11 after.
        if (NumberOfCorrectUses() == 0)
        {
            if (MathUtils.CoinFlip()) maxFlappingPositions = new int[] { 9, 10, 7 };
            else maxFlappingPositions = new int[] { 8, 7, 11 };
        }
        else if (NumberOfCorrectUses() < 3)
        {
            maxFlappingPositions = new int[] { UnityEngine.Random.Range(5, 12), UnityEngine.Random.Range(5, 12), UnityEngine.Random.Range(5, 12)};
        }
        else
        {
            maxFlappingPositions = new int[] { UnityEngine.Random.Range(4, 12), UnityEngine.Random.Range(4, 12), UnityEngine.Random.Range(4, 12) };
        }

        yield break;
    }

    void Update()
    {
        if (controls.interactable == true) UpdateFlappingSpeed();
    }

    void UpdateFlappingSpeed()
    {

        // Each fail cancels two correct uses. The multiplier runs from 1 to 4 because Lerp clamps
        // t; for example, 10 boosted uses and no patient successes give 1.5.
        int boostedUses = Mathf.Max(0, NumberOfCorrectUses() - NumberOfFails()*2);
        float taskSpeedMultiplier = Mathf.Lerp(1f, 2f, boostedUses / (boostedUses + 10f)) + Mathf.Lerp(0f, 1f, numberOfSuccessesWithCurrentPatient / 15f) + Mathf.Lerp(0f, 1f, numberOfConsecutiveSuccessesWithCurrentPatient / 7f);

        for (int i = 0; i < cupKnobs.Count; i++)
        {
            // The fractional part of uses·π·(i+1) gives each cup a variation between 0.85 and 1.15
            // that stays fixed for the current use count.
            float randomMod = Mathf.Lerp(0.85f, 1.15f, NumberOfUses() * Mathf.PI * (i + 1) % 1);
            float finalTaskSpeedMultiplier = taskSpeedMultiplier * (randomMod);

            // Speed is 0.35 at the target and falls with distance, and a larger multiplier shrinks
            // both distances and the peak. With multiplier 1, three steps off gives 0.35/4 ≈
            // 0.088. With multiplier 4, the target gives 0.175 and three steps off give
            // 0.35/1.75/2 = 0.1.
            float stepDifference = (Mathf.Abs(maxFlappingPositions[i] - cupKnobs[i].knob.currentStep)) / finalTaskSpeedMultiplier;
            float flapSpeedModifier = (maxFlapSpeed) / (stepDifference + 1f) / Mathf.Sqrt(finalTaskSpeedMultiplier);
            cupKnobs[i].cup.SetFlapSpeed(flapSpeedModifier);
        }
    }

    public void OnConfirmButtonClicked()
    {
        // Confirming with every knob at zero is ignored.
        if (cupKnobs.TrueForAll(k => k.knob.currentStep == 0)) return;

        // Disabling controls also halts UpdateFlappingSpeed, so it does not overwrite the commit's
        // flap-speed tweens.
        controls.interactable = false;
        StartCoroutine(DoCommitFlow());
    }

    public IEnumerator DoCommitFlow()
    {
        OnExecutionFlowStarted();

        bool succes = true;
        for (int i = 0; i < cupKnobs.Count; i++)
        {
            var cupKnob = cupKnobs[i];
            bool succesInner = (cupKnob.knob.currentStep == maxFlappingPositions[i]);
            if (succesInner == false) { succes = false; }
            // Each lamp shows whether its own knob matched.
            cupKnob.cup.lamp.enabled = succesInner;

            this.Tween(p => cupKnob.cup.SetFlapAmplitude(Mathf.Lerp(1f, 0f, p)), 1f);

            float currentFlapSpeed = cupKnob.cup.flapSpeed;
            this.Tween(p => cupKnob.cup.SetFlapSpeed(Mathf.Lerp(currentFlapSpeed, 0.7f, p)), 0.5f);
        }

        yield return new WaitForSeconds(0.5f);

        if (succes == true)
        {
            AudioHandler.Instance.completed.Play(1f, 1f);
            yield return new WaitForSeconds(0.5f);
            AddSuccesStats();
            yield return new WaitForSeconds(1.5f);
            NewTask();

            yield break;
        }

        // Five blinks of 0.1 seconds each, each ending with only the correct cups lit.
        for (int i = 0; i < 5; i++)
        {
            cupKnobs.Map(ck => ck.cup.lamp.enabled = true);
            yield return new WaitForSeconds(0.05f);
            for (int j = 0; j < cupKnobs.Count; j++)
            {
                var cupKnob = cupKnobs[j];
                bool succesInner = (cupKnob.knob.currentStep == maxFlappingPositions[j]);
                cupKnob.cup.lamp.enabled = succesInner;
            }
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.1f);

        AddFailStats();
        
        for (int i = 0; i < cupKnobs.Count; i++)
        {
            var cupKnob = cupKnobs[i];

            if (cupKnob.knob.currentStep != maxFlappingPositions[i])
            {
                float currentKnobValue = cupKnob.knob.value;
                // Only wrong knobs are eased back to 0 along flapDownAnimation and then reset.
                this.Tween(p => cupKnob.knob.value = Mathf.Lerp(currentKnobValue, 0f, p), 1f, 0f, flapDownAnimation, TweenExtension.PlaybackMode.Forward, null, null, cupKnob.Reset);
            }
        }

        yield return new WaitForSeconds(1f);

        NewTask();
    }

    public override void Decouple()
    {
        // Stopping coroutines first keeps a pending NewTask from restarting the round during
        // removal.
        StopAllCoroutines();
        base.Decouple();
        float wiresFillAmount = wires.fillAmount;
        this.Tween(p => wires.fillAmount = Mathf.Lerp(wiresFillAmount, 0f, p), 0.5f);
        TweenCupsOut();
    }
}
