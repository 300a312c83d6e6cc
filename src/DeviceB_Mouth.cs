/*
 * Runs a tracking task on a patient's mouth. The player turns a knob from 0 toward its last step,
 * while a trailing value follows at a speed that drops as the gap widens. The gap is an angle,
 * with both values mapped from 0–1 to 0–360 degrees. If the gap ever exceeds freeAngle the task is
 * lost; reaching the knob's last step first wins. Until won or lost is set, each FixedUpdate
 * drives the mouth sprite, volume and shake from the gap. After that, a coroutine plays the
 * result, drains the knob to zero and calls NextTask, which draws a new freeAngle and speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceB_Mouth : Device
{
    /// <summary>
    /// Largest allowed gap in degrees between the knob and the trailing value. NextTask redraws it
    /// as a whole number from 75 to 84.
    /// </summary>
    [Range(20, 140)]
    public float freeAngle = 80;
    /// <summary>
    /// Lags behind knob.value on the same 0–1 scale and is read as an angle through multiplying by
    /// 360.
    /// </summary>
    private float tailValue;
    [Range(0.25f, 10.75f)]
    public float speedScale = 1;
    [Header("Knob")]
    public UIKnob knob;

    [Header("Mouth")]
    public Image mouth;
    public Image skin;
    public Sprite[] mouthSprites;
    public Sprite lostMouthSprite;
    /// <summary>
    /// Captured once in Start; every shake offsets from it, and every reset returns to it.
    /// </summary>
    Vector3 startMouthPos;

    [Header("Lights")]
    public Image[] lights;
    public Color on;
    public Color off;
    public Color warning;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioSource audioSource2;
    public AnimationCurve volumeCurve;

    float timeOfLastSpriteChange;
    float timeOfLastShake;

    /// <summary>
    /// Switches between 0 and 1 to alternate two mouth frames.
    /// </summary>
    int animationIndex = 0;

    /// <summary>
    /// Either flag freezes FixedUpdate; NextTask clears them.
    /// </summary>
    bool won;
    bool lost;

    void OnEnable()
    {
        skin.color = Patient.Get().data.skinColor;
        infoScreen.SetActive(true);
        SetControlsActive(false);
        mount.MountToPatient(0.5f);
        SetControlsActive(true);
        lost    = false;
        won     = false;
    }

    void Start()
    {
        startMouthPos = mouth.transform.position;
        GameDataManager.Instance.SetTimePaused(false);
    }

    public override void OnDeviceRemoved()
    {
        mouth.sprite = mouthSprites[0];
        mouth.transform.position = startMouthPos;
        audioSource.volume = 0;
        infoScreen.SetActive(false);
        SetControlsActive(false);
        knob.value = 0;
        tailValue = 0;
        knob.UseCurrentRotationAsZeorRef();
        gameObject.SetActive(false);
    }
    void Update()
    {
        UpdateLights();
    }
    void FixedUpdate()
    {
        // Once a result is set, its coroutine moves the knob and trailing value, so the per-step
        // logic stops.
        if (lost || won) return;
        DoAnimation();
        SetVolume();
        DoShake();
        CheckEndGameConditions();
    }

    void DoAnimation()
    {
        float ad = ComputeAngleDiscrepency();

        // Speed falls with the fourth root of the gap and has a floor of 0.008 before scaling.
        // With speedScale 1, a gap of 1 gives 0.02 and a gap of 16 gives 0.01. A gap of 81 gives
        // about 0.0067, which is raised to 0.008.
        float lerpSpeed = Mathf.Max(0.0200f / Mathf.Pow(ad, 0.25f), 0.0080f) * speedScale;
        // Within 3 degrees of the limit the speed doubles, and within 1.5 it quadruples, so the
        // trailing value catches up faster near a loss.
        if (freeAngle - ad <= 3)
        {
            lerpSpeed *= 2;
            if (freeAngle - ad <= 1.5f)
            {
                lerpSpeed *= 2;
            }
        }
        // LerpAngle works in degrees and takes the short way round, the same way
        // ComputeAngleDiscrepency measures the gap.
        tailValue = Mathf.LerpAngle(tailValue * 360, knob.value * 360, lerpSpeed) / 360;
        bool newAnimationFrame = false;
        float frameRate = 0;

        bool lastFrame = false;

        bool close = false;
        bool gulp = false;

        // Keeps the divisor at 5 or more below the limit. With freeAngle 80: ad 40 gives frameRate
        // 1.33, a frame every 0.3s, and ad 75 gives frameRate 6, a frame every 0.067s.
        float gulpStart = freeAngle + 5;

        // Here, and at or beyond freeAngle, frameRate stays 0, so 0.4 / frameRate is infinite and
        // the timer never fires.
        if (ad < 5)
        {
            gulp = true;
        }
        else if (ad < freeAngle * 2 / 3 && knob.value < 0.5f)
        {
            close = true;
            frameRate = 1 / (gulpStart - ad) * 60;
        }
        else if (ad < freeAngle * 2 / 3)
        {
            frameRate = 1 / (gulpStart - ad) * 60;
        }
        else if (ad < freeAngle)
        {
            frameRate = 1 / (gulpStart - ad) * 60;
            lastFrame = true;
        }

        // Flips animationIndex whenever 0.4 / frameRate seconds have passed; a gap closer to the
        // limit raises frameRate and speeds up the flicker.
        if ((Time.time - timeOfLastSpriteChange) > 0.4f / frameRate)
        {
            animationIndex = (animationIndex + 1) % 2;
            timeOfLastSpriteChange = Time.time;
            newAnimationFrame = true;
        }
        // Under 5 degrees, the mouth is redrawn every step on the primary frame.
        if (gulp)
        {
            newAnimationFrame = true;
            animationIndex = 0;
        }
        if (newAnimationFrame)
        {
            // The primary frame picks the sprite nearest knob.value; with 5 sprites and a knob at
            // 0.6, round(2.4) = 2. The alternate frame uses one sprite lower, here 1. In the last
            // third before the limit it uses closed sprite 0 instead. In the close zone only the
            // primary frame is used.
            if (animationIndex != 0 && !close)
            {
                if (lastFrame)
                {
                    mouth.sprite = mouthSprites[0];
                    return;
                }
                else
                {
                    mouth.sprite = mouthSprites[Mathf.Clamp(Mathf.RoundToInt(knob.value * (mouthSprites.Length - 1)) - 1, 0, mouthSprites.Length - 1)];
                }
            }
            else
            {
                if (lastFrame)
                    mouth.sprite = mouthSprites[Mathf.Clamp(Mathf.RoundToInt(knob.value * (mouthSprites.Length - 1)), 0, mouthSprites.Length - 1)];
                else
                    mouth.sprite = mouthSprites[Mathf.Clamp(Mathf.RoundToInt(knob.value * (mouthSprites.Length - 1)), 0, mouthSprites.Length - 1)];
            }
        }
    }
    void DoShake()
    {
        if (Time.time - timeOfLastShake > 0.1f)
        {
            // Shake grows with the gap and with the knob's square root, capped at 20. For a knob
            // at 1 and a tail at 0.8, (0.2 × 1)^1.5 × 50 ≈ 4.5. Offsets are cast to int, so an
            // intensity below 1 gives no movement.
            float intensity = Mathf.Pow(Mathf.Abs(knob.value - tailValue) * Mathf.Sqrt(knob.value), 1.5f) * 50;

            intensity = Mathf.Min(intensity, 20);

            mouth.transform.position = startMouthPos + new Vector3((int)Random.Range(-intensity, intensity), (int)Random.Range(-intensity, intensity), 0);
            timeOfLastShake = Time.time;
        }
    }

    void CheckEndGameConditions()
    {
        // Loss is checked before the win, so a gap over freeAngle on the last step still loses.
        lost = ComputeAngleDiscrepency() > freeAngle;

        if (lost)
        {
            audioSource.volume = 0;
            audioSource2.volume = 0;
            mouth.sprite = lostMouthSprite;
            knob.OnMouseUp();
            StartCoroutine(DoMistakeFlow());
        }
        else if (knob.currentStep >= knob.steps - 1)
        {
            won = true;
            knob.OnMouseUp();
            StartCoroutine(DoWinFlow());
        }
        if (lost || won) SetControlsActive(false);
    }
    void SetVolume()
    {
        // Sprite 0, the closed mouth, plays at a quarter of the curve's volume. A weight of 1
        // makes LerpVolume set the target at once.
        if (mouth.sprite == mouthSprites[0])
        {
            LerpVolume(volumeCurve.Evaluate(knob.value) * 0.25f, 1);
        }
        else
        {
            LerpVolume(volumeCurve.Evaluate(knob.value), 1);
        }

        var voicePitch = GameDataManager.Instance.currentPatient.data.voicePitch;
        // Pitch rises with the knob around the patient's voice pitch; a knob at 0.5 gives exactly
        // voicePitch.
        audioSource.pitch = knob.value + voicePitch - 0.5f;
    }

    void UpdateLights()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            // Light i turns on above (i + 1) / (count + 0.1). With 5 lights the thresholds are
            // about 0.20, 0.39, 0.59, 0.78 and 0.98, so the last light needs a nearly full knob.
            bool active = (knob.value > (i + 1) / (lights.Length + 0.1f));
            float hiddenBias = Mathf.Clamp01(80f / freeAngle * 0);
            bool activeSecret = (tailValue * hiddenBias + knob.value * (1 - hiddenBias)) > (i + 1) / (lights.Length + 0.1f);
            // After a loss, every lit light shows the warning colour.
            if (lost && (activeSecret || active))
            {
                lights[i].color = warning;
            }
            else if (activeSecret && active)
            {
                lights[i].color = on;
            }
            else if (activeSecret || active)
            {
                lights[i].color = warning;
            }
            else
            {
                lights[i].color = off;
            }
        }
    }

    IEnumerator DoWinFlow()
    {
        OnExecutionFlowStarted();
        AudioHandler.Instance.completed.Play(1f, 1f);
        StartCoroutine(DoWinShake(1));
        mouth.sprite = mouthSprites[mouthSprites.Length - 1];
        audioSource.volume = 1;
        // Raises the trailing value by 1/24 every 0.2s; from 0.5 that is 12 steps, 2.4s. won stays
        // set, so FixedUpdate never judges this gap.
        while (tailValue < 1)
        {
            tailValue = Mathf.Clamp01(tailValue + 1f / 24);
            yield return new WaitForSeconds(0.2f);
        }
        tailValue = knob.value;
        yield return new WaitForSeconds(0.5f);
        AddSuccesStats();
        mouth.sprite = mouthSprites[0];
        mouth.transform.position = startMouthPos;

        audioSource.volume = 0; // tell device we dont speak ito the pipe
        yield return new WaitForSeconds(0.5f);
        // Drains the knob by 1/24 every 0.05s with the trailing value following, which takes 1.2s
        // from full.
        while (knob.value > 0)
        {
            knob.value = Mathf.Clamp01(knob.value - 1f / 24);
            tailValue = knob.value;
            yield return new WaitForSeconds(0.05f);
        }
        NextTask();
    }
    IEnumerator DoWinShake(float duration)
    {
        // With duration 1, this runs eleven steps 0.1s apart, with intensity falling from 5 to 0.
        for (int i = (int)(duration * 10); i >= 0; i--)
        {
            float intensity = i / (duration * 2);
            mouth.transform.position = startMouthPos + new Vector3(Mathf.Sin(Time.time * 10) * intensity, Mathf.Sin(Time.time * 20) * intensity, 0);
            yield return new WaitForSeconds(0.1f);
        }
    }
    IEnumerator DoMistakeFlow()
    {
        AddFailStats();
        StartCoroutine(DoTeethGrindingShake());
        // The trailing value drops to 0 at once while the knob drains slowly, 1/24 every 0.1s.
        // lost stays set, so this gap is never checked.
        tailValue = 0;
        yield return new WaitForSeconds(0.5f);
        while (knob.value > 0)
        {
            knob.value = Mathf.Clamp01(knob.value - 1f / 24);
            yield return new WaitForSeconds(0.1f);
        }
        NextTask();
    }
    void NextTask()
    {
        // If the device is not allowed, won or lost stays set and the device remains frozen with
        // its controls off.
        if (!data.AllowedWithCurrentSymptoms())
            return;

        NumberOfCorrectUses();
        GameDataManager.Instance.GetCurrentMoney();
        // Uses the integer overload, whose maximum is exclusive, giving 75 to 84; speedScale is
        // drawn from 0.8 to 1.
        freeAngle = Random.Range(75, 85);
        speedScale = Random.Range(0.8f, 1f);

        won = false;
        lost = false;

        knob.UseCurrentRotationAsZeorRef();
        SetControlsActive(true);
    }
    IEnumerator DoTeethGrindingShake()
    {
        for (int i = 5; i >= 0; i--)
        {
            // Six steps 0.1s apart, with intensity 15, 12, 9, 6, 3 and 0.
            float intensity = (i) * 3;
            mouth.transform.position = startMouthPos + new Vector3((int)Random.Range(-intensity, intensity), (int)Random.Range(-intensity, intensity), 0);
            yield return new WaitForSeconds(0.1f);
        }
    }
    float ComputeAngleDiscrepency()
    {
        // Measures the difference on a circle, from 0 to 180 degrees. A knob at 0.9 and a tail at
        // 0.1 differ by 288 raw degrees but give 72 here.
        return Mathf.Abs(Mathf.DeltaAngle(tailValue * 360, knob.value * 360));
    }
    void LerpVolume(float to, float weight)
    {
        audioSource.volume = Mathf.Lerp(audioSource.volume, to, weight);
    }
    void SetControlsActive(bool active = true)
    {
        knob.enabled = active;
        controls.interactable = active;
    }
    public override void OnTreatmentEnded()
    {
        // Stopping the coroutines also cancels any result flow still running, so that flow never
        // reaches NextTask.
        StopAllCoroutines();

        knob.value = 0;
        tailValue = 0;
        SetControlsActive(false);
        mouth.sprite = mouthSprites[0];
        audioSource.volume = 0;
    }
}
