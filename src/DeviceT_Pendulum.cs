/*
 * Runs a timing game where the player drags a pendulum around the lower half of a circle, or lets
 * it swing freely, while a crystal pulses on a fixed cosine cycle. Each frame compares the
 * pendulum's angular step with the step the pulse expects, and a good match adds to buildUp, which
 * also decays over time. Reaching the cap starts a win sequence that stops the task and puts
 * time-stop and device cooldowns in place. buildUp also widens the swirl mask and fades in the
 * higher crystal chimes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceT_Pendulum : Device
{

    [Header("Pendulum")]
    public Transform circleCenter;
    public Transform pendulumControllerTransform;
    public UIButton pendulumButton;
    float svingRadius = 45f;

    float pendulumVelocity;

    float currentPendulumAngle;
    float previousPendulumAngle;

    public float lastAngleExtreme;

    [Header("Crystal")]
    public Image crystalPulsateOverlay;
    public SimpleSpriteAnimation crystalAnimation;
    public List<AudioSource> crystalChimes;

    float crystalPower;
    float pulsDuration;

    [Header("timing")]
    public Image matchVisualizerDebug;

    float previousCrystalPower;

    public float perfectAngleDebug;
    public float actulAngleDebug;

    public AudioInfo tikSound;

    public float buildUp;
    const float maxBuildUp = 45;

    public AudioInfo winSound;

    [Header("Swirl")]
    public RectTransform swirlMask;
    public Image swirlImage;

    [Header("game flow")]
    bool taskInProgress;

    public static CooldownInfo timeStoppedInfo = new CooldownInfo();

    private void OnEnable()
    {

        crystalChimes.Map(c => c.volume = 0f);

        buildUp = 0f;

        taskInProgress = true;
        lastAngleExtreme = -0.5f * Mathf.PI;

        infoScreen.SetActive(true);
        // Both bounds are 0.6, so one full crystal pulse lasts 0.6 seconds.
        pulsDuration = UnityEngine.Random.Range(0.6f, 0.6f);

        mount.MountToPatient(0, null);

        SetPendulumAngle(-0.5f * Mathf.PI);
        // Copying current into previous keeps the first frame from seeing a jump away from the
        // starting bottom position (-π/2).
        previousPendulumAngle = currentPendulumAngle;
    }

    void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform);
    }

    IEnumerator DoWinFlow()
    {
        // Cleared first so Update stops decaying buildUp and cannot start this coroutine again,
        // and SetCrystalPower lets the crystal fade out.
        taskInProgress = false;

        yield return new WaitForSeconds(1f);

        winSound.Play(1f, 1.5f);

        yield return new WaitForSeconds(2f);

        timeStoppedInfo.SetOnCooldown(10f);
        MainUIHandler.Instance.deviceSelector.SetCurrentDeviceOnCooldown(20, 0);
        yield break;
    }

    private void Update()
    {


        swirlImage.transform.eulerAngles += new Vector3(0, 0, Time.deltaTime * (-50));

        float angle = 0f;
        bool ignoreSpeed = false;

        if (pendulumButton.pressed)
        {
            Vector2 controlsVector = MainUIHandler.Instance.MousePosition() - (Vector2)circleCenter.position;
            angle = Mathf.Atan2(controlsVector.y, controlsVector.x);

            // Atan2 returns (-π, π], and angles above the horizontal snap to 0 or -π, which keeps
            // the dragged pendulum on the lower half.
            if (angle >  0) {
                angle = angle < Mathf.PI / 2 ? 0 : -Mathf.PI;
            }
            Debug.Log("angle: " + angle);
            pendulumVelocity = 0;
        }
        else
        {
            ignoreSpeed = true;
            Vector2 controlsVector = pendulumControllerTransform.localPosition;
            angle = Mathf.Atan2(controlsVector.y, controlsVector.x);

            // A point 0.25 units below the bob sits nearer -π/2, so the angle difference acts as
            // gravity. At angle 0, angle2 ≈ -0.0056, so velocity grows by 0.0056 and the angle
            // moves down. The 0.975 damping then shrinks velocity each frame.
            Vector2 controlsVector2 = new Vector3(pendulumControllerTransform.localPosition.x, pendulumControllerTransform.localPosition.y - 0.25f);
            float angle2 = Mathf.Atan2(controlsVector2.y, controlsVector2.x);

            if (angle > Mathf.PI / 2)
            {
                angle = -Mathf.PI;
            }

            pendulumVelocity += angle - angle2;
            pendulumVelocity *= 0.975f;
            angle -= pendulumVelocity;
        }

        SetPendulumAngle(angle);

        // Ticks when the bob crosses the bottom between frames, but only if it moved more than
        // deltaTime radians and is more than 0.1 from the last recorded extreme.
        if ((previousPendulumAngle < -Mathf.PI / 2) != (currentPendulumAngle < -Mathf.PI / 2) && Mathf.Abs(previousPendulumAngle - currentPendulumAngle) > Time.deltaTime && Mathf.Abs(lastAngleExtreme - currentPendulumAngle) > 0.1f)
        {
            tikSound.Play(1f, 1f);
        }

        // Power cycles 1 → 0 → 1 over pulsDuration, and the crystal animation resumes within 0.02
        // of the peak.
        float newPower = 0.5f + Mathf.Cos(Time.time * Mathf.PI * 2f / pulsDuration) / 2.0f;
        SetCrystalPower(newPower);

        if (1-newPower < 0.02)
        {
            crystalAnimation.Resume();
        }


        float abs = Mathf.Abs(crystalPower - previousCrystalPower);
        // This is the expected angle step this frame: π per full pulse, weighted by power doubled
        // so its average is 1.
        float angleChangeMax = Mathf.PI * (Time.deltaTime / pulsDuration) * (crystalPower*2);

        perfectAngleDebug = angleChangeMax;

        float actualAngleChange = Mathf.Abs(currentPendulumAngle - previousPendulumAngle);
        actulAngleDebug = actualAngleChange;
        // Score peaks when the actual step equals the expected one. With expected 0.1, steps of
        // 0.05 or 0.15 both give 0.05, while a step of 0.25 gives -0.05.
        float angleChangeFordeel =  angleChangeMax - Mathf.Abs(angleChangeMax - actualAngleChange);
        // A freely swinging pendulum earns only a tenth of any positive score.
        if (ignoreSpeed == true) { 
            if (angleChangeFordeel > 0) 
            { 
                angleChangeFordeel *= 0.1f;
            }
        }

        // Gain grows with distance from the last extreme, so full swings count more, and negative
        // scores add nothing.
        buildUp += Mathf.Max(0, angleChangeFordeel * Mathf.Abs(lastAngleExtreme - angle) * 4);
        matchVisualizerDebug.fillAmount = 0.5f + (angleChangeMax - Mathf.Abs(angleChangeMax - actualAngleChange)) * 10;

        if (taskInProgress)
        {

            // Decay is 4/pulsDuration per second (about 6.7), and buildUp is then clamped to [0,
            // 45]. Reaching exactly 45 starts the win flow.
            buildUp -= Time.deltaTime * 4 / pulsDuration;

            buildUp = Mathf.Max(0, buildUp);
            buildUp = Mathf.Min(maxBuildUp, buildUp);

            if (buildUp == maxBuildUp)
            {
                StartCoroutine(DoWinFlow());

            }
        }

        // The swirl grows from 50 at buildUp 0 to 320 at the cap.
        float swirlSize = 50f + 6 * buildUp;

        swirlMask.sizeDelta = new Vector2(swirlSize, swirlSize);
    }

    private void OnDisable()
    {
        infoScreen.SetActive(false);
    }

    void SetPendulumAngle(float angle)
    {
        previousPendulumAngle = currentPendulumAngle;
        currentPendulumAngle = angle;
        // Places the handle on a circle of radius 45 and rotates the mount so the bottom (-π/2)
        // maps to 0 degrees.
        pendulumControllerTransform.localPosition = new Vector3(Mathf.Cos(angle) * svingRadius, Mathf.Sin(angle) * svingRadius, 0f);
        mount.transform.eulerAngles = new Vector3(0, 0, angle * 180 / Mathf.PI + 90);
    }

    void SetCrystalPower(float value)
    {
        previousCrystalPower = crystalPower;
        if (taskInProgress) {
            crystalPower = value;
        } else
        {
            // After a win, power can only fall, so the crystal settles at the next trough instead
            // of pulsing.
            crystalPower = Mathf.Min(crystalPower, value);
        }

        // 45^1.5 ≈ 301.9, so the multiplier runs from about 0.066 at buildUp 0 to 1.066 at the
        // cap. Chime i scales by multiplier^i, so chime 0 follows power alone and higher chimes
        // fade in as buildUp rises.
        float multiplier = (Mathf.Pow(buildUp, 1.5f) + 20)/ Mathf.Pow(maxBuildUp, 1.5f);

        for (int i = 0; i < crystalChimes.Count; i++)
        {
            crystalChimes[i].volume = crystalPower / 5 * Mathf.Pow(multiplier, i);
        }

        // At each pulse trough, the pendulum's angle becomes the reference extreme used for ticks
        // and scoring.
        if (value < 0.02f)
        {
            lastAngleExtreme = currentPendulumAngle;
            Debug.Log("lastAngleExtreme set to " + lastAngleExtreme);
        }
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }

    public override void OnDeviceRemoved()
    {
        this.gameObject.SetActive(false);
    }

    public override Mount FindMountForCurrentPatient()
    {
        return mount;
    }
}
