/*
 * A knob-driven maze minigame. Each physics step turns the knob's step position into an angle,
 * turns the change since the previous step into a smoothed angular velocity for the active maze's
 * rigidbody, and copies the maze's rotation onto the mount. NewTask picks a random maze, moves the
 * grid under it, and shows the ball only when the personality bar is off cooldown and the patient
 * has, or had at treatment start, a personality. Success stats are added once, when the ball's
 * local y drifts far enough from 15. Decouple sets overrideRotation so FixedUpdate stops steering
 * the mount while a tween turns it back to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeviceM_MindMaze : Device {

    public UIKnob knob;
    public List<Rigidbody2D> mazes;
    private Rigidbody2D currentMaze;
    public Rigidbody2D ball;
    public UnityEngine.UI.Image grid;
    public AudioInfo crankAudio;
    private float angleOfLastCrankSound;
    private Vector3 lastAngle;
    private float targetAngleVelocity;
    private float currentAngularVelocity;
    private bool gameOn = false;
    private bool overrideRotation = false;   

    void OnEnable() {
        NewTask();
        currentMaze.transform.eulerAngles = Vector3.zero;
        // Seeded from the knob's current position so the first FixedUpdate sees no difference and
        // the maze does not jolt.
        lastAngle = new Vector3(0f, 0f, 360f * knob.currentStep / knob.steps);
        infoScreen.gameObject.SetActive(true);
        mount.MountToPatient(0f);
        Patient.Get().transform.SetParent(mount.transform);
        Patient.Get().transform.SetAsFirstSibling();
        MainUIHandler.Instance.SendToBack(infoScreen.transform);
    }

    void NewTask() {
        controls.interactable = true;
        overrideRotation = false;
        gameOn = true;
        // On the first call currentMaze has not been assigned yet, so the null-conditional skips
        // hiding a previous maze.
        currentMaze?.gameObject?.SetActive(false);
        currentMaze = mazes.RandomElement();
        currentMaze.gameObject.SetActive(true);
        grid.transform.SetParent(currentMaze.transform);
        grid.transform.SetAsFirstSibling();
        grid.transform.SetLocalEulerZAngle(0f);
        grid.transform.SetLocalPossition(0f, 0f);
        var isOnCooldown = MainUIHandler.Instance.patientMonitor.personalityBar.coolDownInfo.isOnCooldown;
        var hasPersonality = GameDataManager.Instance.currentPatient.hasPersonality;
        var hasPersonalityAtStartOfTreatment = Patient.Get().hadPersonalityAtStartOfTreatment;
        if (!isOnCooldown && (hasPersonality || hasPersonalityAtStartOfTreatment)) 
        {
            ball.gameObject.SetActive(true);
        }
        else
        {
            ball.gameObject.SetActive(false);
            MainUIHandler.Instance.bottomRightTV.WriteOutOneLetterAtATime(
                Texts.Original.noPersonalityFound.Translation()
            );
        }
        // The ball is placed at the maze's local position and its velocity cleared, even when it
        // stays hidden.
        ball.transform.localPosition = currentMaze.transform.localPosition;
        ball.velocity = Vector2.zero;
    }

    public override Mount FindMountForCurrentPatient()
    {
        return this.mount;
    }

    void OnDisable() {
        currentMaze.gameObject.SetActive(false);
        Patient patient = Patient.Get();
        mount.transform.eulerAngles = Vector3.zero;
        patient.transform.SetParent(MainUIHandler.Instance.patientContainer);
    }

    private void FixedUpdate() {
        float angle = 360f * knob.currentStep / knob.steps;
        // DeltaAngle on the negated angles gives the signed shortest change, so wrapping is
        // handled: last 350, now 10 gives DeltaAngle(-350, -10) = -20.
        float difference = Mathf.DeltaAngle(-lastAngle.z, -angle);
        // Limits the change to 10 degrees per step, then moves halfway toward it; from 0 with a
        // change of 10 the velocity becomes 5.
        difference = Mathf.Clamp(difference, -10f, 10f);
        currentAngularVelocity = Mathf.Lerp(currentAngularVelocity, difference, 0.5f);
        lastAngle = new Vector3(0f, 0f, angle);
        if (!overrideRotation) {
            // The smoothed value is scaled by 180/π and 0.93, so 5 becomes about 266.
            currentMaze.angularVelocity = currentAngularVelocity * 180f / Mathf.PI * 0.93f;
            mount.transform.eulerAngles = currentMaze.transform.eulerAngles;
        }
        // The ball counts as out when its local y is above 110 or below -80. gameOn makes this
        // fire only once per task.
        if (gameOn && Mathf.Abs(ball.transform.localPosition.y - 15) > 95f) {
            AddSuccesStats();
            ball.gameObject.SetActive(false);
            gameOn = false;
        }
        // A crank sound plays whenever the knob has moved more than 30 degrees, the short way
        // round, from where the last sound played.
        if (Mathf.Abs(Mathf.DeltaAngle(angleOfLastCrankSound, angle)) > 30f) {
            angleOfLastCrankSound = angle;
            crankAudio.Play();
        }
    }

    public override void OnTreatmentEnded()
    {
        this.StopAllCoroutines();
    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    public override void Decouple() {
        base.Decouple();
        overrideRotation = true;
        // Each tween step lerps from the mount's current angle rather than a fixed start, so the
        // rotation eases toward zero over 0.5 seconds.
        this.Tween(AnimateRotationBackToZero, 0.5f);
    }

    void AnimateRotationBackToZero(float progress) {
        mount.transform.SetGlobalEulerZAngle(Mathf.LerpAngle(mount.transform.eulerAngles.z, 0f, progress));
    }

}
