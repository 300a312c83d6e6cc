/*
 * Runs a rhythm-copying task on the patient's ear. NewTask builds a random six-note pattern of
 * long and short notes, and DoPlayTaskAudio loops it through taskAudioSource with a matching
 * visual cue while the player sets one toggle per note. Submit stops the loop, plays the player's
 * answer back through the phone while pulsing the phone and mount parts, compares the toggles with
 * the pattern note by note, records stats and starts a new task. The device's stats raise
 * difficulty by changing short-note pitch and gap timing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceE_Ear : Device {
    public EarPhone              phone;
    public Image                 ear;
    public AudioSource           taskAudioSource;
    public Image                 visualRythmCue;
    public Sprite                visualRythmCueShort;
    public Sprite                visualRythmCueLong;

    public UIToggle[]            inputs;

    [Header("Submit Flow")]
    public UIButton              submitButton;
    public Image                 curveDisplay;
    public SimpleSpriteAnimation flatCurve;
    public SimpleSpriteAnimation wildCurve;
    public AudioSource           phoneAudio;

    /// <summary>
    /// One entry per note, true for a long note; NewTask always builds six, and DoSubmitFlow
    /// indexes it by toggle position.
    /// </summary>
    List<bool> currentCorrectRythm;

    Coroutine  currentTaskRoutine;

    bool       lastAttempWasSucces;

    void OnEnable() {
        ear.color = Patient.Get().data.skinColor;

        if (mount != null)
            mount.MountToPatient();

        // Undoes any scaling left by SetPhoneResponseAudioOn; mount is used as a MultipartMount
        // here and in that method.
        foreach (var part in (mount as MultipartMount).parts)
            part.transform.localScale = Vector3.one;

        phone.FoldOut();

        controls.interactable = false;
        infoScreen.SetActive(true);

        this.Invoke(NewTask, 0.8f);
    }

    void OnDisable() {
        ear.transform.localPosition = Vector3.zero;

        SetAudioOn(false);
        SetPhoneResponseAudioOn(false);
    }

    void Update() {
        if (phoneAudio.isPlaying) {
            // The beat counts tenths of a second. When a frame crosses into a new tenth, the ear
            // jumps to x = -1 on even beats and +1 on odd ones, so it shakes while the phone
            // plays.
            var currentBeat       = (int)(Time.time * 10);
            var lastFrameBeat     = (int)((Time.time - Time.deltaTime) * 10);
            if (currentBeat != lastFrameBeat)
                ear.transform.localPosition = new Vector2(currentBeat % 2 == 0 ? -1f : 1f, 0);
        }
        else {
            ear.transform.localPosition = Vector3.zero;
        }
    }

    void NewTask() {
        controls.interactable = false;
        submitButton.Deselect();

        currentCorrectRythm = new List<bool>(new bool[6]);

        // The first use always has two long notes; later uses draw 1 to 4, because integer
        // Random.Range excludes 5. The true entries fill the front, and the shuffle scatters them.
        int numberOfLongNotes = NumberOfUses() == 0 ? 2 : UnityEngine.Random.Range(1, 5);
        for (int i = 0; i < numberOfLongNotes; i++)
            currentCorrectRythm[i] = true;
        currentCorrectRythm.ShuffleInPlace();

        inputs.Map(i => i.SetToggle(false));
        inputs[0].clickedAudio.Play(pitchMultiplier: 1f);

        // The loop repeats until DoSubmitFlow stops it through this handle.
        currentTaskRoutine = StartCoroutine(DoPlayTaskAudio());
        controls.interactable = true;
    }

    public void Submit() {
        StartCoroutine(DoSubmitFlow());
    }

    IEnumerator DoSubmitFlow() {
        OnExecutionFlowStarted();

        controls.interactable = false;

        StopCoroutine(currentTaskRoutine);

        SetAudioOn(false);

        yield return new WaitForSeconds(0.25f);
        yield return DoPlayResponseAudio();

        var success = true;
        for (int inputIndex = 0; inputIndex < inputs.Length; inputIndex++) {
            // Every toggle must match its note, with on meaning long; one mismatch fails the
            // attempt.
            success &= inputs[inputIndex].IsOn == currentCorrectRythm[inputIndex];
        }

        if (success) {
            AudioHandler.Instance.completed.Play();
            AddSuccesStats();
        }
        else {
            AddFailStats();
        }

        lastAttempWasSucces = success;

        // Pauses 2.7 s after a success or 1.5 s after a failure before the next pattern.
        yield return new WaitForSeconds(success ? 2.7f : 1.5f);

        NewTask();
    }

    IEnumerator DoPlayTaskAudio() {
        // Computed once per task loop. It needs at least 9 correct uses, correct uses divided by
        // fails (integer division, fails counted as at least 1) of 2 or more, a successful last
        // attempt, and a use count divisible by 3 or 5. For example, 9 correct with 4 fails gives
        // 2 and qualifies, but 9 with 5 fails gives 1 and does not.
        bool allowSuperHardMode =
            NumberOfCorrectUses() >= 9 &&
            NumberOfCorrectUses() / Mathf.Max(1, NumberOfFails()) >= 2 &&
            lastAttempWasSucces &&
            (NumberOfUses() % 3 == 0 || NumberOfUses() % 5 == 0);

        yield return new WaitForSeconds(0.5f);

        float scale = 0.33f;
        var longNoteDuration = new WaitForSeconds(scale);
        var shortNoteDuration = new WaitForSeconds(scale / 4);

        var waitAfterSequence = new WaitForSeconds(scale * 4);

        while (true) {
            // The source plays through the whole sequence; SetAudioOn only raises and drops its
            // volume, so each note is a gated slice of one continuous sound.
            taskAudioSource.Play();

            foreach (var isLongNote in currentCorrectRythm) {
                if (isLongNote) {
                    taskAudioSource.pitch = 1f;
                    visualRythmCue.sprite = visualRythmCueLong;
                    SetAudioOn(true);
                    // A long slot is 0.33 s of sound plus 0.33 s of silence; super hard mode
                    // stretches the silence to as much as 0.44 s.
                    yield return longNoteDuration;
                    SetAudioOn(false);

                    yield return new WaitForSeconds(scale * (allowSuperHardMode ? UnityEngine.Random.Range(1f, 1.33f) : 1f));
                }
                else {
                    // After 6 correct uses following a success, short notes get a random pitch
                    // from 1 to 1.5. From 3 correct uses on, the pitch is a fixed offset instead:
                    // 3 uses give 1 + (9.4248 mod 0.26), about 1.065.
                    if (NumberOfCorrectUses() >= 6 && lastAttempWasSucces) {
                        taskAudioSource.pitch = 1f + UnityEngine.Random.value * 0.5f;
                    }
                    else if (NumberOfCorrectUses() >= 3) {
                        taskAudioSource.pitch = 1f + ((NumberOfCorrectUses() * Mathf.PI) % 0.26f);
                    }
                    else {
                        taskAudioSource.pitch = 1.12246f; // two semitones
                    }
                    visualRythmCue.sprite = visualRythmCueShort;
                    SetAudioOn(true);
                    // A short slot is 0.0825 s of sound and 0.2475 s of silence, half a long slot;
                    // super hard mode cuts the silence to as little as a third.
                    yield return shortNoteDuration;
                    SetAudioOn(false);

                    yield return new WaitForSeconds(scale * 3f / 4f * (allowSuperHardMode ? UnityEngine.Random.Range(0.33f, 1f) : 1f));
                }
            }

            taskAudioSource.Stop();

            // Pauses 1.32 s before the pattern repeats.
            yield return waitAfterSequence;
        }
    }

    IEnumerator DoPlayResponseAudio() {
        float scale = 0.33f;

        var longNoteDuration = new WaitForSeconds(scale);
        var waitAfterLongNote = new WaitForSeconds(scale);

        var shortNoteDuration = new WaitForSeconds(scale / 2);
        var waitAfterShortNote = new WaitForSeconds(scale / 2);

        // Plays the answer one toggle at a time and highlights that toggle while its note sounds.
        // An on toggle gives a 0.33 s note at pitch 0.75; an off toggle gives a 0.165 s note at a
        // higher pitch. Each note is followed by an equal silence.
        foreach (var input in inputs) {
            input.overrideMaterial = MainUIHandler.Instance.highlightedMaterial;

            if (input.IsOn) {
                phoneAudio.pitch = 0.75f;

                SetPhoneResponseAudioOn(true);
                yield return longNoteDuration;
                SetPhoneResponseAudioOn(false);
                yield return waitAfterLongNote;
            }
            else {
                phoneAudio.pitch = 0.84184504f;

                SetPhoneResponseAudioOn(true);
                yield return shortNoteDuration;
                SetPhoneResponseAudioOn(false);
                yield return waitAfterShortNote;
            }

            input.overrideMaterial = null;
        }
    }

    void SetAudioOn(bool on) {
        taskAudioSource.volume = on ? 0.8f : 0f;
        visualRythmCue.enabled = on;
    }

    void SetPhoneResponseAudioOn(bool on) {
        var multipart = mount as MultipartMount;

        if (on) {
            phoneAudio.Play();
            // While the note sounds, the phone and every mount part stretch to 1.2 by 1.1 and the
            // wild curve replaces the flat one; turning off restores unit scale.
            phone.transform.localScale = new Vector3(1.2f, 1.1f, 1f);
            foreach (var part in multipart.parts)
                part.transform.localScale = new Vector3(1.2f, 1.1f, 1f);

            flatCurve.enabled = false;
            wildCurve.enabled = true;
        }
        else {
            phoneAudio.Stop();
            phone.transform.localScale = Vector3.one;
            foreach (var part in multipart.parts)
                part.transform.localScale = Vector3.one;

            flatCurve.enabled = true;
            wildCurve.enabled = false;
        }
    }

    //   ___ _                  ___     _
    //  | _ \ |__ _ _  _ ___ __| \ \   / /_ _ _ _
    //  |  _/ / _` | || (_-</ _` |\ \ / / _` | '_|
    //  |_| |_\__,_|\_, /__/\__,_| \ V /\__,_|_|
    //              |__/           \_/

    public override void OnDeviceRemoved() {
        infoScreen.SetActive(false);
        // Deactivating triggers OnDisable, which silences both audio paths and recentres the ear.
        gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded() {
        // Stops the task loop and any submit flow that is running.
        StopAllCoroutines();
    }

    public override Mount FindMountForCurrentPatient() {
        return mount;
    }
}
