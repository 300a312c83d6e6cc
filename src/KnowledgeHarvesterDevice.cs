/*
 * Runs a two-stage harvesting minigame. DoHeadSwaying moves the patient's neck along a sine path
 * and lowers the rod. Firing the rod while the neck is near the centre mounts the device and
 * starts HandleGuitarHero; otherwise DoLoseFlow records a failure and re-enables the rod. In the
 * second stage pooled note images fall past three strings, and hitting a string while an unhit
 * note is within reach scores a point. Missed presses and notes that leave unhit cost one point,
 * and six points run DoWinFlow for six research points while the counter images mirror the count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KnowledgeHarvesterDevice : Device
{
    public Transform rod;
    public Transform neck;
    public Image neckWrinkle;
    public AnimationCurve wrinkleCurve;

    public UIButton rodButton;

    public Transform personalityNotesHolder;
    public Sprite personalityNoteLeft;
    public Sprite personalityNoteMid;
    public Sprite personalityNoteRight;

    /// <summary>
    /// Inactive notes kept for reuse; a note leaves activePersonalityNotes only by being pushed
    /// here.
    /// </summary>
    private Stack<Image> personalityNotesPool = new Stack<Image>();
    private List<Image> activePersonalityNotes = new List<Image>();


    public List<UIButton> noteButtons;

    public List<Image> leftCounter;
    public List<Image> rightCounter;
    public AudioInfo onCompletedAudio;
    public AudioInfo onPointAudio;
    /// <summary>
    /// Counts 0 to 6; AddPoint stops at leftCounter.Count, so six points, and the win, need at
    /// least six counter images per side.
    /// </summary>
    private int currentPointsCount;

    /// <summary>
    /// Local spawn points under personalityNotesHolder for the three lanes; notes fall 200 units
    /// from here.
    /// </summary>
    private Vector2 leftNoteStartPosition = new Vector2(-21.5f, 118f);
    private Vector2 midNoteStartPosition = new Vector2(-0.5f, 118f);
    private Vector2 rightNoteStartPosition = new Vector2(21.5f, 118f);


    float neckTime;
    /// <summary>
    /// Written every sway frame by DoHeadSwaying and read when the rod fires.
    /// </summary>
    bool closeEnoughToX;
    bool shoulMoveNeck = true;
    void OnEnable()
    {
        foreach (var button in noteButtons)
        {
            button.interactable = false;
        }
        neck.GetComponent<Image>().color = Patient.Get().data.skinColor;

		infoScreen.SetActive(true);
		controls.interactable = true;
		shoulMoveNeck = true;
        neckWrinkle.enabled = false;
        rodButton.interactable = true;
        ResetPoints();
        StartCoroutine(DoHeadSwaying());
    }

    void Update()
    {
        // Highlights every note inside the vertical hit band, whatever its lane.
        for (int i = activePersonalityNotes.Count - 1; i >= 0; i--)
        {
            activePersonalityNotes[i].material = IsNoteWithinReach(activePersonalityNotes[i].transform) ? MainUIHandler.Instance.highlightedMaterial : null;
        }
    }

    void ResetPoints()
    {
        // Zeroed first so the SubstractPoint call that ReturnNoteToPool makes for unhit notes has
        // no effect during the reset.
        currentPointsCount = 0;
        for (int i = activePersonalityNotes.Count - 1; i >= 0; i--)
        {
            ReturnNoteToPool(activePersonalityNotes[i]);
        }

        foreach (var counter in leftCounter)
        {
            counter.enabled = false;
        }
        foreach (var counter in rightCounter)
        {
            counter.enabled = false;
        }
    }

    public void OnGuitarString(int index)
    {
        // After six points further presses are ignored until ResetPoints in DoWinFlow.
        if (currentPointsCount >= 6)
            return;

        bool success = false;

        // Only the newest note in reach on this string is considered; if it was already hit the
        // loop stops with success still false and the press costs a point.
        for (int i = activePersonalityNotes.Count - 1; i >= 0; i--)
        {
            if(IsNoteWithinReach(activePersonalityNotes[i].transform, index))
            {
                if(activePersonalityNotes[i].GetComponent<Bool>().value == true)
                    break;

                AddPoint();
                success = true;
                activePersonalityNotes[i].GetComponent<Bool>().value = true;
                break;
            }
        }

        if(!success)
            SubstractPoint();
        
        // Starts the win flow on the press that brings the count to exactly six.
        if(currentPointsCount == 6)
        {
            StartCoroutine(DoWinFlow());
        }
    }

    bool IsNoteWithinReach(Transform note, int guitarStringIndex = -1)
    {
        // The vertical band is 30 world units either side of the first string button's height;
        // only noteButtons[0] is used for it.
        var withinReachBarY = Mathf.Abs(note.position.y - noteButtons[0].transform.position.y) < 30;

        if(guitarStringIndex < 0)
            return withinReachBarY;

        // A lane match needs the note within 5 world units horizontally of the chosen string
        // button.
        var withinReachBarX = Mathf.Abs(note.position.x - noteButtons[guitarStringIndex].transform.position.x) < 5;

        return withinReachBarY && withinReachBarX;
    }

    IEnumerator DoWinFlow()
    {
        OnExecutionFlowStarted();

        yield return new WaitForSeconds(0.25f);

        AudioHandler.Instance.completed.Play();

        yield return new WaitForSeconds(0.75f);

        AddSuccesStats();
        // A flat 6 research points per win.
        GameDataManager.Instance.AddResearchPoints(6);

        AudioHandler.Instance.kapokGain.Play();
        onCompletedAudio.Play();

        yield return new WaitForSeconds(1);

        // Clears the counters and returns the live notes to the pool; HandleGuitarHero keeps
        // running and spawns new notes.
        ResetPoints();
    }

    public void OnRodFired()
    {
        rodButton.interactable = false;
        shoulMoveNeck = false;
        // The rod snaps to zero and swaying stops, so the neck stays where it was hit.
        rod.localPosition = Vector3.zero;
        neckWrinkle.enabled = true;

        mount.MountToPatient(0.1f); 
        Patient.Get().face.timeOfLastSuccesfullTreatment = Time.time;

        this.Tween((p) =>
        {
            // Both axes use the square root of the curve value over 0.35 s; e.g. a curve value of
            // 0.25 gives scale 0.5.
            neckWrinkle.transform.localScale = new Vector3(Mathf.Sqrt(wrinkleCurve.Evaluate(p)), Mathf.Sqrt(wrinkleCurve.Evaluate(p)), 1);
        }, 0.35F);

        AudioHandler.Instance.stamp3.Play();
        AudioHandler.Instance.eye.Play();
        AudioHandler.Instance.eye.Play();
        AudioHandler.Instance.eye.Play();

        // closeEnoughToX holds the value from the last sway frame before firing.
        if (closeEnoughToX)
        {
            MainUIHandler.Instance.ShakeScreen();
            StartCoroutine(HandleGuitarHero());
        }
        else
        {
            StartCoroutine(DoLoseFlow());
        }
    }


    IEnumerator DoLoseFlow()
    {
        AddFailStats();
        yield return new WaitForSeconds(1.5f);

        // Resumed swaying lets DoHeadSwaying slide the rod back down from zero at up to 360 units
        // per second.
        shoulMoveNeck = true;
        mount.DismountFromPatient();
        neckWrinkle.enabled = false;
        rodButton.interactable = true; 
    }

    IEnumerator HandleGuitarHero()
    {
        yield return new WaitForSeconds(1);
        foreach (var button in noteButtons)
        {
            button.interactable = true;
        }
        while (true)
        {
            // Spawns only while the patient has personality, the personality bar is off cooldown,
            // and points plus notes on screen are under six, so the notes in play never exceed
            // what is still needed to win.
            if(Patient.Get().stats.hasPersonality)
            {
                if(MainUIHandler.Instance.patientMonitor.personalityBar.coolDownInfo.isOnCooldown == false)
                {
                    if(currentPointsCount + activePersonalityNotes.Count < 6)
                        AddNewPersonalityNote();
                }
            }

            // The interval shrinks as DifficoultyFactor grows; e.g. a factor of 1.75 gives about
            // 0.46 s.
            yield return new WaitForSeconds(0.8f / DifficoultyFactor());
        }
    }

    Image AddNewPersonalityNote()
    {
        Image note;
        // A new note gets a Bool that marks whether it has been hit; a pooled note has that flag
        // cleared and is reactivated.
        if (personalityNotesPool.Count == 0)
        {
            var go = new GameObject("PersonalityNote");
            go.transform.parent = personalityNotesHolder;
            go.transform.localPosition = Vector3.zero;

	        go.AddComponent<Bool>();
            note = go.AddComponent<Image>();
        }
        else
        {
            note = personalityNotesPool.Pop();
            note.GetComponent<Bool>().value = false;
            note.gameObject.SetActive(true);
        }

        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:
                note.sprite = personalityNoteLeft;
                note.transform.localPosition = leftNoteStartPosition;
                break;
            case 1:
                note.sprite = personalityNoteMid;
                note.transform.localPosition = midNoteStartPosition;
                break;
            case 2:
                note.sprite = personalityNoteRight;
                note.transform.localPosition = rightNoteStartPosition;
                break;
        }


        note.SetNativeSize();
        activePersonalityNotes.Add(note);

        // Falls 200 units in 2 / DifficoultyFactor seconds, then returns to the pool; a factor of
        // 1 gives 2 s.
        note.TweenLocalPosition(note.transform.localPosition, note.transform.localPosition + new Vector3(0, -200, 0), 2 / DifficoultyFactor(), onComplete: () => ReturnNoteToPool(note));
        return note;
    }

    float DifficoultyFactor()
    {
        if(NumberOfCorrectUses() == 0)
            return 1;

        // Example: 12 correct uses and 3 successes give 1.25 + 0.25 + 0.25 = 1.75; the uses term
        // caps at 0.5 from 24 uses, while the successes term has no cap.
        var f = 1.25f + 0.5f * Mathf.Clamp01(NumberOfCorrectUses() / 24f) + 0.5f * numberOfSuccessesSinceDeviceAdded / 6f;
        Debug.Log(f);
        return f;
    }

    void ReturnNoteToPool(Image note)
    {
        // A note leaving unhit counts as a miss.
        if(note.GetComponent<Bool>().value == false)
            SubstractPoint();

        note.gameObject.SetActive(false);
        personalityNotesPool.Push(note);
        activePersonalityNotes.Remove(note);
    }

    void AddPoint()
    {
        if(currentPointsCount < leftCounter.Count)
        {
            leftCounter[currentPointsCount].enabled = true;
            rightCounter[currentPointsCount].enabled = true;
            // Pitch rises one semitone per point from 2.8, so point 0 plays at 2.8 and a twelfth
            // point would play at 5.6; the gain sound plays an octave lower.
            float curPitch = Mathf.Pow(2, (currentPointsCount)/12f) * 2.8f;
            onPointAudio.Play(1f, curPitch);
            AudioHandler.Instance.kapokGain.Play(1, curPitch / 2f);
            currentPointsCount++;
        }
    }

    void SubstractPoint()
    {
        if(currentPointsCount > 0)
        {
            // Uses the pitch of the count before the decrement, then hides the counter pair at the
            // new count, which is the pair lit last.
            AudioHandler.Instance.mistake.Play(.5f, Mathf.Pow(2, (currentPointsCount)/12f) * 2.8f);
            currentPointsCount--;
            currentPointsCount = Mathf.Clamp(currentPointsCount, 0, 6);
            leftCounter[currentPointsCount].enabled = false;
            rightCounter[currentPointsCount].enabled = false;
        }
    }

    public IEnumerator DoHeadSwaying()
    {
        while (true)
        {
            if (shoulMoveNeck)
            {
                neckTime += Time.deltaTime;

                float duration = 1;
                
                // Truncated to whole units; x spans ±40 with a period of 2π seconds and y spans
                // ±15 at twice that rate.
                int neckX = (int)(Mathf.Sin((neckTime * 1) / duration) * 40);
                int neckY = (int)(Mathf.Sin((neckTime * 2) / duration) * 15);

                neck.localPosition = new Vector3(neckX, neckY);

                // |neckX| < 6 needs |sin| below 0.15, a short window around each zero crossing.
                closeEnoughToX = Mathf.Abs(neckX) < 6;
                Debug.Log("dist: " + Mathf.Abs(neckX));
                // The rod bobs ±5 around -116 at the neck's vertical rate, shifted in phase by
                // 0.4π.
                float rodY = -116 + (int)(Mathf.Sin((Mathf.PI / 2f) * 0.8f + (neckTime * 2) / duration) * 5);
                // Downward motion is capped at 360 units per second, so the rod slides down from
                // zero after a firing instead of jumping; upward moves have no limit.
                if (rod.localPosition.y - rodY > Time.deltaTime * 120 * 3)
                {
                    rodY = rod.localPosition.y - Time.deltaTime * 120 * 3;
                }

                rod.localPosition = new Vector3(0, rodY);
            }

            yield return null;
        }
    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded()
    {
        StopAllCoroutines();
    }

    public override void Decouple()
    {
        base.Decouple();
        ResetPoints();
        neckWrinkle.enabled = false;
        controls.interactable = false;
        // Slides the rod 116 units down over 0.5 s from wherever it is.
        rod.GetComponent<Image>().TweenLocalPosition(rod.transform.localPosition, rod.transform.localPosition + new Vector3(0, -116, 0), 0.5f);
    }


    /// <summary>
    /// Uses the device's own mount for every patient.
    /// </summary>
    public override Mount FindMountForCurrentPatient()
    {
        return mount;
    }
}
