using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles how the symptom points are showed graphically on the UI.
/// </summary>
public class SymptomPointsBar : MonoBehaviour
{
    public GameObject symptomPointPrfab;
    public Transform pointsContainer;
    public Text amountText;

    /// <summary>
    /// All points currently displayed on screen (As opposed to those that are in the data structure, but not yet visible)
    /// </summary>
    public List<SymptomPoint> visiblePoints = new List<SymptomPoint>();
    /// <summary>
    /// Slot i sits at x = stepDist * i, so with 28 the five slots are at 0, 28, 56, 84 and 112; new
    /// points spawn at 112.
    /// </summary>
    private int stepDist = 28;
    private float timeStep = 0.25f;
    private int totalPointsLeft;
    private bool canHighlight = true;
    private bool removedAnyPoints = false;
    private Coroutine warning;

    public static OptionalBool overrideBlinkStatus = new OptionalBool();

    /// <summary>
    /// Each enable starts from scratch: leftover point objects are destroyed and the count reloads
    /// from the current patient.
    /// </summary>
    private void OnEnable()
    {
        foreach (var point in this.visiblePoints)
        {
            Destroy(point.gameObject);
        }

        this.visiblePoints = new List<SymptomPoint>();
        // Disabling stopped the warning blink; the movement's HandleWarning starts it anew.
        this.warning = null;
        this.totalPointsLeft = GameDataManager.Instance.currentPatient.symptomPoints;
        StartCoroutine(this.HandlePointsMovement(0f));
    }

    private void Update()
    {
        // A removal starts a slide after 2 s. If a slide is already running, only the flag is
        // cleared, since that routine re-checks every point's position on each step.
        if (removedAnyPoints)
        {
            removedAnyPoints = false;
            if (!isCurrentlyRunningMovementRoutine)
            {
                StartCoroutine(this.HandlePointsMovement(2f));
            }
        }


        // Selection is rebuilt every frame: all points are cleared first, then the usable ones are
        // marked again.
        foreach (var point in visiblePoints)
        {
            point.SetSelected(false, false);
        }
        var device = MainUIHandler.Instance.deviceSelector.currentDevice?.data;
        // DoDestroyFlow sets canHighlight to false, so nothing lights up while points blink out.
        if (device != null && device.WorksWithTheCurrentSymptomsInSymptomBar() && this.canHighlight)
        {
            var currentPower = device.powerLevel;
            SymptomPartData foundSpData = null;
            // Walks left to right; each lit point costs one power, so a power level of 3 lights at
            // most three points.
            for (int i = 0; i < this.visiblePoints.Count && currentPower > 0; i++)
            {
                var canBeUsed = device.CanBeUsedForSymptom(this.visiblePoints[i].data) && this.visiblePoints[i].canBeRemoved;
                // && binds tighter than ||. A proximity device stops at the first unusable point
                // once it has lit one, which keeps the lit run contiguous. A single-type device
                // stops at the first point whose data differs from the first lit one.
                if (device.requiresProximity && !canBeUsed && currentPower != device.powerLevel
                    || !device.canRemoveMoreThanOneTypeAtATime && this.visiblePoints[i].data != foundSpData && foundSpData != null)
                {
                    break;
                }

                if (canBeUsed)
                {
                    this.visiblePoints[i].SetSelected(true, true);
                    // When set, the override decides whether the highlight material shows; the
                    // point stays selected either way.
                    if (overrideBlinkStatus.isSet)
                    {
                        this.visiblePoints[i].SetSelected(true, overrideBlinkStatus.value);

                    }

                    foundSpData = this.visiblePoints[i].data;
                    currentPower--;
                }
            }
        }
        this.amountText.text = this.totalPointsLeft.ToString();
    }
    public bool isCurrentlyRunningMovementRoutine { get; private set; }

    /// <summary>
    /// Call this to let the player know that the symptoms in the current patient's symptom bar cannot be healed with the selected device.
    /// </summary>
    public void HandleWarning(float warningDelay = 1.5f)
    {
        var device = MainUIHandler.Instance.deviceSelector.currentDevice?.data;
        // Blinks only when the patient has symptoms, a device is chosen, the device cannot work on
        // the bar and it cannot switch its target.
        var shouldBlink = GameDataManager.Instance.currentPatient.hasSymptoms && device != null && !device.WorksWithTheCurrentSymptomsInSymptomBar() && !device.CanChangeWhatSymptomIsTargeted();
        // The coroutine handle doubles as the blinking flag, so repeated calls do not start a
        // second blink loop.
        var isBlinking = this.warning != null;

        if (shouldBlink && !isBlinking)
        {
            // Start blinking
            this.warning = this.StartCoroutine(DoBlinkWheneverBadDeviceIsChosen(warningDelay));
        }
        else if (!shouldBlink && isBlinking)
        {
            // Stop blinking
            this.StopCoroutine(this.warning);
            this.warning = null;
            // Stopping mid-cycle can leave points hidden, so visibility is restored here.
            this.SetAllPointsVisible(true);
            if (!MainUIHandler.Instance.resultScreen.open) MainUIHandler.Instance.bottomRightTV.Clear();
        }
    }

    /// <summary>
    /// The symptom points on screen start flickering to indicate the current selected diagnosis tool isn't compatible with them.
    /// </summary>
    public IEnumerator DoBlinkWheneverBadDeviceIsChosen(float initialDelay = 3f)
    {
        var shortWait = new WaitForSeconds(.15f);
        var longWait = new WaitForSeconds(1.5f);

        yield return new WaitForSeconds(initialDelay);
        // Names the first entry of the device's worksWith list; no message is written when there
        // is no device or no list.
        var requiredDevice = MainUIHandler.Instance.deviceSelector.currentDevice?.data?.worksWith?[0].stringKey;
        if (requiredDevice != null)
        {
            var message = Texts.Original.wrongDeviceXNotFound.Translation(requiredDevice + " ");
            MainUIHandler.Instance.bottomRightTV.WriteOutOneLetterAtATime(message, Priority.High, 10000f, null, null, null, null, null, TextAnchor.UpperLeft);
        }
        // This loop never ends by itself; HandleWarning stops it. One cycle is four 0.15 s steps
        // plus 1.5 s, 2.1 s in all.
        while (true)
        {
            SetAllPointsVisible(false);
            yield return shortWait;

            AudioHandler.Instance.warning.Play();
            SetAllPointsVisible(true);
            yield return shortWait;

            SetAllPointsVisible(false);
            yield return shortWait;

            SetAllPointsVisible(true);
            yield return shortWait;

            yield return longWait;
        }
    }

    private void SetAllPointsVisible(bool active)
    {
        foreach (var point in this.visiblePoints)
        {
            // Toggles only graphics containers of listed points; points already removed from
            // visiblePoints, such as exploding ones, are untouched.
            point.graphicsContainer.SetActive(active);
        }
    }

    /// <summary>
    /// Removes symptom points once the player manages to use a diagnosis tool compatible with them (that is, if they're highlighted).
    /// </summary>
    public void DestroyHighlightedPoints()
    {
        // Counts the points removed in this call to stagger them: delays of 0.2, 0.4, 0.6 s and so
        // on, and only the first plays the destroyed sound.
        var numberDestroyed = 0;
        for (int i = 0; i < this.visiblePoints.Count; i++)
        {
            if (this.visiblePoints[i].selected)
            {
                // Each electric point removed with a device that does not ignore special symptoms
                // puts that device on cooldown.
                if (this.visiblePoints[i].isElectric)
                {
                    var currentDevice = MainUIHandler.Instance.deviceSelector.currentDevice;
                    if (!(currentDevice != null && currentDevice.data.ignoresSpecial))
                    {
                        MainUIHandler.Instance.deviceSelector.SetCurrentDeviceOnCooldown(40f, 1.5f);
                        MainUIHandler.Instance.deviceSelector.ShowSparks();
                    }
                }
                AudioHandler.Instance.symptomPointDestroyingSound.Play();
                // The coroutine runs up to its first yield at once, so the point is marked for
                // demolition and highlighting is off before the point leaves the list.
                StartCoroutine(this.DoDestroyFlow(this.visiblePoints[i], 0.2f + (numberDestroyed * 0.2f), numberDestroyed == 0));
                // visiblePoints[i] matches the patient's symptom at index i, so both lose the same
                // index; --i keeps the loop from skipping the point that moves into slot i.
                visiblePoints.RemoveAt(i);
                GameDataManager.Instance.currentPatient.RemoveSymptoms(i, 1);
                this.totalPointsLeft--;
                this.removedAnyPoints = true;
                ++numberDestroyed;
                --i;
            }
        }

        if (numberDestroyed > 0)
        {
            StartCoroutine(ChangeTriggerPoints());
        }
    }

    /// <summary>
    /// Disables the shock status from all electric symptom points and places it again on random other points.
    /// </summary>
    private IEnumerator ChangeTriggerPoints()
    {
        yield return new WaitForSeconds(2.5f);

        var balanceGain = 0;
        foreach (var point in this.visiblePoints)
        {
            if (point.isElectric)
            {
                point.isElectric = false;
                balanceGain++;
            }
        }

        // Electro points placement rules
        // `balanceGain` contains how many electro points were cleared; with some chance one fewer is placed again.
        // `possibleVictims` contains all points that are neither bombs, ice cubes nor being removed.

        if (MathUtils.Chance(0.2f))
        {
            --balanceGain;
        }

        // Example: with one electric point cleared, a new one is placed 80% of the time and none
        // 20%; with none cleared, nothing is placed.
        if (balanceGain > 0)
        {
            var possibleVictims = new List<SymptomPoint>();
            foreach (var point in this.visiblePoints)
            {
                if (!point.isBomb && !point.isIceCube && !point.isSetForDemolition)
                {
                    possibleVictims.Add(point);
                }
            }

            // Each victim leaves the candidate list, so no point is picked twice; fewer candidates
            // than balanceGain simply places fewer.
            for (int i = 0; i < balanceGain && possibleVictims.Count > 0; i++)
            {
                var victim = UnityEngine.Random.Range(0, possibleVictims.Count);
                possibleVictims[victim].isElectric = true;
                possibleVictims.RemoveAt(victim);
            }
        }
    }

    public IEnumerator InstantlyRemovePoint(SymptomPoint point)
    {
        if (point.isSetForDemolition)
        {
            yield break;
        }

        // Marked before the index check, so a point that is not in the list is still marked and
        // never handled twice.
        point.isSetForDemolition = true;


        var index = this.visiblePoints.IndexOf(point);
        // There are some cases where the point is not in the list anymore (or never was), so we need to make sure that doesn't mess things up
        if (index < 0)
        {
            yield break;
        }

        this.visiblePoints.RemoveAt(index);
        // Uses the same index as visiblePoints, keeping both lists aligned.
        GameDataManager.Instance.currentPatient.RemoveSymptoms(index, 1);
        this.totalPointsLeft--;
        this.removedAnyPoints = true;
        point.Explode();
        // The object is destroyed only after the explosion animation has run its full duration.
        yield return new WaitForSeconds(point.explosion.Duration);
        Destroy(point.gameObject);
    }

    /// <summary>
    /// We remove the symptom points one by one, and give the player a certain amount of science for each.
    /// </summary>
    private IEnumerator DoDestroyFlow(SymptomPoint point, float removementDelay, bool makeSound)
    {
        if (point.isSetForDemolition)
        {
            yield break;
        }
        point.isSetForDemolition = true;
        // Turns highlighting off in Update; the first flow to finish turns it back on.
        this.canHighlight = false;
        Color normalColor = point.normalColor;
        var semiTransColor = new Color(normalColor.r, normalColor.g, normalColor.b, .5f);
        // Three blinks of 0.08 s off and 0.08 s on take 0.48 s before the staggered delay starts.
        var blinkAmount = 3;
        var time = .08f;
        var waitForBlink = new WaitForSeconds(time);
        // Here we make the selected symptom points blink before being destroyed
        for (int i = 0; i < blinkAmount; i++)
        {
            point.image.color = semiTransColor;
            point.outerBorder.color = semiTransColor;
            yield return waitForBlink;
            point.image.color = normalColor;
            point.outerBorder.color = normalColor;
            yield return waitForBlink;
        }
        yield return new WaitForSeconds(removementDelay);
        point.Explode();

        if (makeSound)
        {
            AudioHandler.Instance.symptomPointDestroyed.Play();
        }

        // One science reward per removed point.
        GameDataManager.Instance.AddScienceRewardForRemovingSymptom();
        yield return new WaitForSeconds(point.explosion.Duration);
        Destroy(point.gameObject);


        this.canHighlight = true;
    }

    /// <summary>
    /// Instantiates a new symptom point at the right end of the bar.
    /// </summary>
    private void CreateSymptomPoint()
    {
        var currentPatient = GameDataManager.Instance.currentPatient;

        var pointObject = GameObject.Instantiate(this.symptomPointPrfab, this.pointsContainer);
        // Spawns in slot 4, the rightmost of five; HandlePointsMovement slides it left into its
        // slot.
        pointObject.transform.localPosition = new Vector2(this.stepDist * 4, 0);

        // If there is no symptom distribution yet, roll one
        if (currentPatient.currentSymptomParts == null)
        {
            currentPatient.RerollSymptomDistribution();
        }



        // The point's index in visiblePoints picks its symptom, keeping visiblePoints[i] aligned
        // with currentSymptomParts[i].
        pointObject.GetComponent<SymptomPoint>().SetUp(currentPatient.currentSymptomParts[this.visiblePoints.Count]);
        this.visiblePoints.Add(pointObject.GetComponent<SymptomPoint>());

        AudioHandler.Instance.symptomPointMoveSound.Play();
    }

    /// <summary>
    /// Makes all symptom points move one step to the left on the screen.
    /// </summary>
    /// <remarks>
    /// This methods runs until all visible symptom points have reached their desired position.
    /// </remarks>
    private IEnumerator HandlePointsMovement(float delay)
    {
        // Set before the delay so Update does not start a second routine during it.
        this.isCurrentlyRunningMovementRoutine = true;

        yield return new WaitForSeconds(delay);
        var allPointsDone = false;
        var stepCoutner = 0;
        var wait = new WaitForSeconds(this.timeStep);
        while (!allPointsDone)
        {
            // totalPointsLeft minus the visible count is how many points are not shown yet.
            // Example: 7 left with 5 visible leaves 2 waiting, but the cap of five blocks
            // creation.
            bool shouldCreate = this.visiblePoints.Count < 5 && this.totalPointsLeft - this.visiblePoints.Count > 0;
            ++stepCoutner;
            allPointsDone = !shouldCreate;

            // A new point appears only on every second step, 0.5 s apart with a 0.25 s step.
            if (shouldCreate && stepCoutner % 2 == 0)
            {
                this.CreateSymptomPoint();
            }

            yield return wait;
            for (int i = 0; i < this.visiblePoints.Count; i++)
            {
                // Each step moves every point that is still right of its slot one stepDist to the
                // left.
                if (this.visiblePoints[i].transform.localPosition.x > this.stepDist * i)
                {
                    // The loop ends once no point needed to move and no more points need to be created.
                    allPointsDone = false;
                    AudioHandler.Instance.symptomPointMoveSound.Play();
                    this.visiblePoints[i].transform.localPosition = new Vector2(this.visiblePoints[i].transform.localPosition.x - this.stepDist, 0);
                }
            }
        }
        // Once the bar has settled, re-checks whether the wrong-device warning should run.
        HandleWarning();
        this.isCurrentlyRunningMovementRoutine = false;
    }
}
