/*
 * Runs a counting minigame on a Unity UI screen. Each task shows a target symbol and scatters some
 * symbol particles, a set number of which match it, and the player submits a count. OnEnable
 * mounts the device and starts DoNewTaskFlow and the endless HandleAnimations loop. While
 * isSearching is set, HandleAnimations steps the particle physics and the noise stripes. Update
 * ends searching after the search button is released, and SubmitChoice runs DoSubmitFlow, which
 * scores the count and chains into the next task. flowIsRunning is shared by both flows, Update
 * and the tutorial blinks, and it keeps them from acting mid-flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TreatmentD_CountingDevice : Device
{
    public List<UIButton> choiceButtons;
    public AudioInfo onButtonDeselectedAudio;
    public Transform mainContainer;
    public List<CountingDeviceSymbolParticle> symbolContainers;
    public List<Sprite> symbolSprites;
    public List<Image> staticNoiseStripes;
    public List<Image> dynamicNoiseStribes;
    public List<Image> dynamicBackgroundStribes;
    public Image correctSpriteIndicator;
    public UIButton searchButton;
    public AudioInfo frameStepSound;
    public AudioSource screenNoise;
    public AudioInfo symbolChangeSound;
    public Transform wires;
    /// <summary>
    /// The particles in play this task: the first numberOfMovingThings entries of the shuffled
    /// symbolContainers.
    /// </summary>
    private List<CountingDeviceSymbolParticle> movingThings = new List<CountingDeviceSymbolParticle>();
    int numberOfMovingThings;
    int numberOfCorrectThings;
    /// <summary>
    /// Update reads this so a search lasts at least 0.3 s after each press.
    /// </summary>
    private float timeOfLastSearchButtonDown;
    /// <summary>
    /// Parity drives the idle jitter in HandleAnimations and the step sound in DoAnimationStep.
    /// </summary>
    private int frameCount = 0;
    private bool flowIsRunning;
    private bool isSearching;
    private bool isDoneWithSearchButtonTutorial;
    private Coroutine firstTimeTutorialBlinks;
    /// <summary>
    /// Cached from NumberOfCorrectUses() when each task starts; it sets the difficulty, the
    /// tutorial state and when Update may end a search.
    /// </summary>
    private int numberOfCorrectUses;

    public override void OnDeviceRemoved()
    {
        controls.interactable = false;
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
        searchButton.Deselect();
        isSearching = false;
    }

    public override void OnTreatmentEnded()
    {
        mount.StopFlicker();
        StopAllCoroutines();
        searchButton.normalMaterial = null;
        controls.interactable = false;
        searchButton.Deselect();
        isSearching = false;
    }

    /// <summary>
    /// Stops every coroutine and the search state before base.Decouple, so no flow or animation
    /// keeps touching the UI.
    /// </summary>
    public override void Decouple()
    {
        mount.StopFlicker();
        searchButton.Deselect();
        isSearching = false;
        searchButton.overrideSprite = null;
        screenNoise.Stop();
        StopAllCoroutines();
        searchButton.normalMaterial = null;
        base.Decouple();

        // Captured so the slide to -60 starts from wherever the wires are, even mid-way through
        // the OnEnable tween.
        float currentWiresLocation = wires.localPosition.y;

        searchButton.pressedAudio.Play(1,4);
        this.Tween((float p) =>
        {
            wires.SetLocalYPossition(Mathf.Lerp(currentWiresLocation, -60, p));
        }, 0.3f);
    }

    void Awake()
    {
        controls.interactable = false;
        isSearching = false;
    }

    void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform);
    }

    void OnEnable()
    {
        controls.interactable = false;

        mount.MountToPatient(0.5f);
        // Slides the wires up from -60 to 0 over 0.3 s: (1 - p) * -60 gives -60 at p = 0 and 0 at
        // p = 1, and the press sound plays when it completes.
        this.Tween((float p) =>
        {
            wires.SetLocalYPossition((1 - p) * -60);
        }, 0.3f, 0f, null, TweenExtension.PlaybackMode.Forward, null, null, () =>
        {
            searchButton.pressedAudio.Play(1,4);
        });
        searchButton.Deselect();
        isSearching = false;

        infoScreen.SetActive(true);
        NewTask();

        StartCoroutine(HandleAnimations());
    }

    /// <summary>
    /// Every 3 s it blinks the search button's highlight material twice (0.25 s on, 0.25 s off). It
    /// ends once a flow is running at the start of a cycle or the tutorial counts as done.
    /// </summary>
    IEnumerator HandleFirstTimeTutorialBlinks()
    {
        while (true)
        {
            if (flowIsRunning)
                yield break;

            yield return new WaitForSeconds(3);

            if (isDoneWithSearchButtonTutorial)
                yield break;

            for (int i = 0; i < 2; ++i)
            {
                // During a flow the highlight is skipped, but the material is still reset to null
                // below.
                if (!flowIsRunning)
                    searchButton.normalMaterial = searchButton.highlightMaterial;

                yield return new WaitForSeconds(0.25f);
                searchButton.normalMaterial = null;
                yield return new WaitForSeconds(0.25f);
            }
        }
    }

    void NewTask()
    {
        StartCoroutine(DoNewTaskFlow());
    }

    IEnumerator DoNewTaskFlow()
    {
        flowIsRunning = true;

        numberOfCorrectUses = NumberOfCorrectUses();
        // Done after three correct uses here; OnSearchButtonDown counts it done after two.
        isDoneWithSearchButtonTutorial = numberOfCorrectUses >= 3;
        if (firstTimeTutorialBlinks != null)
            StopCoroutine(firstTimeTutorialBlinks);

        correctSpriteIndicator.enabled = false;

        foreach (var wire in staticNoiseStripes)
        {
            wire.enabled = true;
        }

        foreach (var wire in dynamicNoiseStribes)
        {
            wire.enabled = false;
        }

        yield return new WaitForSeconds(0.3f);

        symbolContainers.Map((p) =>
        {
            p.gameObject.SetActive(false);
        });
        symbolContainers.ShuffleInPlace();
        movingThings.Clear();

        // First-time players get 2 to 4 matches (the integer Random.Range excludes its upper
        // bound) and two more particles in total, so 4 to 6. Later tasks get 1 to 8 matches among
        // Max(matches, 6) to 9 particles; with 8 matches that is 8 or 9 particles.
        // symbolContainers must hold at least as many entries as the particle count.
        if (numberOfCorrectUses == 0)
        {
            numberOfCorrectThings = Random.Range(2, 5);
            numberOfMovingThings = numberOfCorrectThings + 2;
        }
        else
        {
            numberOfCorrectThings = Random.Range(1, 9);
            numberOfMovingThings = Random.Range(Mathf.Max(numberOfCorrectThings, 6), 10);
        }

        int indexOfCorrectSprite = Random.Range(0, symbolSprites.Count);
        List<Sprite> wrongSprites = new List<Sprite>();

        correctSpriteIndicator.enabled = true;
        // Cycles the target indicator through six random sprites 0.1 s apart, as a slot-machine
        // reveal. The change sound plays only when the sprite actually differs.
        for (int i = 0; i < 6; ++i)
        {
            var testSprite = symbolSprites.RandomElement();
            if (testSprite != correctSpriteIndicator.sprite)
            {
                symbolChangeSound.Play(0.2f, 2);
            }

            correctSpriteIndicator.sprite = testSprite;
            yield return new WaitForSeconds(0.1f);
        }

        correctSpriteIndicator.sprite = symbolSprites[indexOfCorrectSprite];

        yield return new WaitForSeconds(0.2f);

        for (int i = 0; i < symbolSprites.Count; ++i)
            if (i != indexOfCorrectSprite)
                wrongSprites.Add(symbolSprites[i]);

        // The containers were shuffled above, so the matching particles, which are the first
        // numberOfCorrectThings, land on random containers.
        for (int i = 0; i < numberOfMovingThings; i++)
        {
            movingThings.Add(symbolContainers[i]);
            movingThings[i].gameObject.SetActive(true);

            if (i < numberOfCorrectThings)
            {
                movingThings[i].isCorrectSymbol = true;
                movingThings[i].symbolDisplay.sprite = symbolSprites[indexOfCorrectSprite];
            }
            else
            {
                movingThings[i].isCorrectSymbol = false;
                movingThings[i].symbolDisplay.sprite = wrongSprites.RandomElement();
            }
        }

        foreach (var particle in movingThings)
            particle.Init();

        // Each static stripe is lit with a 50% chance, then up to three random ones are forced on
        // (RandomElement can pick the same stripe twice).
        foreach (var wire in staticNoiseStripes)
        {
            wire.enabled = Random.value < 0.5f;
        }

        for (int i = 0; i < 3; ++i)
            staticNoiseStripes.RandomElement().enabled = true;

        foreach (var wire in dynamicNoiseStribes)
        {
            wire.enabled = true;
        }

        // After more than one correct use, only a 0.1 s noise burst plays. Newer players get a 1 s
        // automatic search instead: with isSearching set, HandleAnimations moves the particles as
        // if the button were held.
        if (numberOfCorrectUses > 1)
        {
            frameStepSound.Play(1, 1);
            screenNoise.Play();
            yield return new WaitForSeconds(0.1f);
            screenNoise.Stop();
        }
        else
        {
            searchButton.overrideSprite = searchButton.pressedSprite;
            searchButton.pressedAudio.Play(1, 1);
            isSearching = true;
            mount.StartFlicker(0.1f, 0.5f);
            yield return new WaitForSeconds(1f);
            isSearching = false;
            mount.StopFlicker();

            searchButton.overrideSprite = null;
            onButtonDeselectedAudio.Play(1, 1);
        }

        flowIsRunning = false;

        controls.interactable = true;

        if (!isDoneWithSearchButtonTutorial)
        {
            firstTimeTutorialBlinks = StartCoroutine(HandleFirstTimeTutorialBlinks());
        }
    }

    /// <summary>
    /// All stripes in the list shift by the same integer step, drawn from -2 to 5, so they usually
    /// drift down. Each stripe has a 10% chance to toggle, and otherwise a 20% chance to be forced
    /// on. A stripe that falls below -70 wraps to 70.
    /// </summary>
    void HandleDynamicOverlay(List<Image> stribes)
    {
        float moveBy = Random.Range(-2, 6);
        foreach (var wire in stribes)
        {
            if (Random.value < 0.1f)
            {
                wire.enabled = !wire.enabled;
            }
            else if (Random.value < 0.2f)
            {
                wire.enabled = true;
            }

            wire.transform.localPosition = new Vector3(wire.transform.localPosition.x, wire.transform.localPosition.y - moveBy, wire.transform.localPosition.z);

            if (wire.transform.localPosition.y < -70)
            {
                wire.transform.localPosition = new Vector3(wire.transform.localPosition.x, 70, wire.transform.localPosition.z);
            }
        }
    }

    void Update()
    {
        float timeSinceLastSearchButtonDown = Time.time - timeOfLastSearchButtonDown;

        // Searching ends only after a flow ends, the button is up and 0.3 s have passed since the
        // last press. Until the first correct use, a still-selected button keeps the search going.
        if (!flowIsRunning && !searchButton.pressed && timeSinceLastSearchButtonDown > 0.3f)
        {
            if (numberOfCorrectUses > 0 || !searchButton.selected)
            {
                StopSearching();
            }
        }
    }

    /// <summary>
    /// Each pass advances frameCount. When idle, it jitters the screen by one unit and waits up to
    /// 0.2 s, breaking out early when a search starts. When searching, it runs one DoAnimationStep,
    /// which waits 0.1 s.
    /// </summary>
    IEnumerator HandleAnimations()
    {
        WaitForSeconds waitForFramestep = new WaitForSeconds(0.1f);
        while (true)
        {
            frameCount++;
            if (!isSearching)
            {
                mainContainer.localPosition = frameCount % 2 == 0 ? Vector3.zero : new Vector3(0, 1, 0);
                if (controls.interactable)
                {
                    // While controls are live, at least three static stripes stay lit.
                    while (staticNoiseStripes.Count(s => s.enabled) < 3)
                        staticNoiseStripes.RandomElement().enabled = true;
                }

                float timeBeforePause = Time.time;
                while (Time.time - timeBeforePause < 0.2f)
                {
                    yield return null;
                    if (isSearching)
                        break;
                }
            }
            else
            {
                yield return DoAnimationStep();
            }
        }
    }

    void StopSearching()
    {
        isSearching = false;
        mount.StopFlicker();
        if (screenNoise.isPlaying)
            screenNoise.Stop();
        if (searchButton.selected)
        {
            searchButton.Deselect();
            onButtonDeselectedAudio.Play();
        }
    }

    /// <summary>
    /// One search frame: it flickers the static stripes, moves the particles with five times the
    /// base forces, jitters each symbol image by an integer offset from -2 to 1, and plays the step
    /// sound on even frames.
    /// </summary>
    IEnumerator DoAnimationStep()
    {
        WaitForSeconds waitForFramestep = new WaitForSeconds(0.1f);
        if (!screenNoise.isPlaying)
            screenNoise.Play();
        foreach (var stribe in staticNoiseStripes)
        {
            bool farAwayFromGoal = numberOfConsecutiveSuccessesWithCurrentPatient == 0;
            // Stripes light more often (0.06 instead of 0.02) only with at least one consecutive
            // success and correct uses minus twice the fails of at least 3. For example, 5 correct
            // uses and 1 fail give 5 - 2 = 3, so 0.06.
            if (Random.value < (farAwayFromGoal || numberOfCorrectUses - NumberOfFails() * 2 < 3 ? 0.02f : 0.06f))
            {
                stribe.enabled = true;
            }
            else if (Random.value < (farAwayFromGoal || numberOfCorrectUses - NumberOfFails() * 3 < 4 ? 0.6f : 0.4f))
            {
                stribe.enabled = false;
            }
        }

        HandleParticlesPsysicsMovement(5);
        foreach (var particle in movingThings)
            particle.symbolDisplay.transform.localPosition = new Vector2(Random.Range(-2,2), Random.Range(-2,2));

        HandleDynamicOverlay(dynamicNoiseStribes);
        HandleDynamicOverlay(dynamicBackgroundStribes);

        if (frameCount % 2 == 0)
            frameStepSound.Play(1, 2);

        yield return waitForFramestep;
    }

    public void OnSearchButtonDown()
    {
        isSearching = true;
        frameCount = 0; // Do this so the first thing on display is the flipped version
        timeOfLastSearchButtonDown = Time.time;
        isDoneWithSearchButtonTutorial = numberOfCorrectUses >= 2;

        mount?.StartFlicker(0.1f, 0.5f);
    }

    public void SubmitChoice(int value)
    {
        // The submitted number is correct only if it equals the matching count of the current
        // task.
        StartCoroutine(DoSubmitFlow(value == numberOfCorrectThings));
    }

    /// <summary>
    /// On a correct count, the wrong symbols vanish one by one and the matches are destroyed with
    /// effect flashes before success stats are added. On a wrong count, the mount flickers, fail
    /// stats are added and the matches blink three times to reveal them. Either way, the flow ends
    /// by starting the next task, whose flow clears flowIsRunning when it finishes.
    /// </summary>
    IEnumerator DoSubmitFlow(bool correct)
    {
        OnExecutionFlowStarted();
        flowIsRunning = true;
        if (isSearching)
            StopSearching();

        controls.interactable = false;
        yield return new WaitForSeconds(0.2f);

        if (correct)
        {
            foreach (var particle in movingThings)
            {
                if (!particle.isCorrectSymbol)
                {
                    particle.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.05f);
                }
            }


            AudioHandler.Instance.completed.Play(1, 1);
        }

        // Lit stripes turn off one at a time, 0.05 s apart, so the clearing is visible.
        foreach (var wire in staticNoiseStripes)
        {
            if (wire.enabled)
            {
                wire.enabled = false;
                yield return new WaitForSeconds(0.05f);
            }
        }

        foreach (var wire in dynamicNoiseStribes)
        {
            wire.enabled = false;
        }

        yield return new WaitForSeconds(0.6f);

        if (correct)
        {
            foreach (var particle in movingThings)
            {
                if (particle.isCorrectSymbol)
                {
                    AudioHandler.Instance.symptomPointDestroyingSound.Play(1, 2);
                    particle.gameObject.SetActive(false);
                    mount.effectObject.SetActive(true);
                    yield return new WaitForSeconds(0.075f);
                    mount.effectObject.SetActive(false);
                    yield return new WaitForSeconds(0.075f);
                }
            }

            yield return new WaitForSeconds(0.3f);
            AddSuccesStats();

            yield return new WaitForSeconds(1);
        }
        else
        {
            mount.StartFlicker(0.1f, 0.5f);
            AddFailStats();
            yield return new WaitForSeconds(0.75f);
            mount.StopFlicker();

            for (int i = 0; i < 3; ++i)
            {
                foreach (var particle in movingThings)
                {
                    if (particle.isCorrectSymbol)
                        particle.gameObject.SetActive(false);
                }
                mount.effectObject.SetActive(false);
                yield return new WaitForSeconds(0.25f);
                foreach (var particle in movingThings)
                {
                    if (particle.isCorrectSymbol)
                        particle.gameObject.SetActive(true);
                }
                mount.effectObject.SetActive(true);
                yield return new WaitForSeconds(0.25f);
            }
            mount.effectObject.SetActive(false);
            yield return new WaitForSeconds(0.25f);
        }

        yield return new WaitForSeconds(0.5f);
        onButtonDeselectedAudio.Play();
        foreach (var button in choiceButtons)
            button.Deselect();

        NewTask();
    }

    /// <summary>
    /// Particles are kept inside a soft box (x from -85 to 85, y from -10 to 37) by nudges, not
    /// hard walls. Each is pushed away from any other within 25 units, then moved by its own Move.
    /// </summary>
    void HandleParticlesPsysicsMovement(float scalar = 1)
    {
        foreach (var particle in movingThings)
        {
            if (particle.transform.localPosition.y > 37)
                particle.velocity += new Vector2(0, -0.06f * scalar);
            if (particle.transform.localPosition.y < -10)
                particle.velocity += new Vector2(0, 0.06f * scalar);
            if (particle.transform.localPosition.x > 85)
                particle.velocity += new Vector2(-0.03f * scalar, 0);
            if (particle.transform.localPosition.x < -85)
                particle.velocity += new Vector2(0.03f * scalar, 0);

            // The clamp runs before the repulsion, so this step's repulsion adds on top of a speed
            // capped at 1.
            particle.velocity = Vector2.ClampMagnitude(particle.velocity, 1);
        }
        foreach (var particle in movingThings)
        {
            // Each pair is visited in both orders and both particles are pushed each time, so a
            // close pair gets 0.05 * scalar of push per step.
            foreach (var particleTwo in movingThings)
            {
                if (particle == particleTwo)
                    continue;

                Vector2 vectorFromPToOther = (Vector2)(particle.transform.localPosition - particleTwo.transform.localPosition);

                if (vectorFromPToOther.magnitude < 25)
                {
                    particle.velocity += vectorFromPToOther.normalized * 0.025f * scalar;
                    particleTwo.velocity -= vectorFromPToOther.normalized * 0.025f * scalar;
                }
            }
        }
        foreach (var particle in movingThings)
        {
            particle.Move(scalar);
        }
    }
}
