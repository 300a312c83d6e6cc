/*
 * Runs a whack-a-mole task on the nose. ResumeWackamole loops forever; each round flips one side's
 * panel to reveal a button for a short window, and sometimes shows wrong buttons instead. A press
 * stops the loop and plays tube, accordion and sound effects. A hit lights two point lamps and
 * resumes the loop; anything else records a failure and restarts from zero points through NewTask.
 * Six points finish the task, record a success and open the device cards shutter. The curtain
 * shakes harder as points grow, and the reveal window shrinks with the net correct record and the
 * current points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceN_Nose : Device {
    public Image                   nose;
    public Image                   skin;
    public Transform               curtain;

    public ImageSequencer          leftTube;
    public ImageSequencer          rightTube;

    public UIButton                correctLeftButton;
    public UIButton                correctRightButton;
    public UIButton                wrongLeftButton;
    public UIButton                wrongRightButton;

    public BinaryPanelFlipper      leftButtonFlipper;
    public BinaryPanelFlipper      rightButtonFlipper;
    public Sprite                  buttonNormalSprite;
    public Sprite                  buttonActiveSprite;

    public Image                   leftAccordeonBox;
    public Image                   rightAccordeonBox;
    public SimpleSpriteAnimation   accordionMiddle;
    public AnimationCurve          accordionAnimationCurve;

    /// <summary>
    /// The real button on the side being revealed, or null between rounds; presses are judged
    /// against it.
    /// </summary>
    private UIButton               correctButton;

    public List<Image>             pointLamps;
    public Sprite                  lampOn;
    public Sprite                  lampOff;
    public AudioInfo               turnLampSound;

    /// <summary>
    /// Index of the next lamp to light; each hit lights two, so three hits reach 6.
    /// </summary>
    private int                    currentPoints;

    public AudioInfo               noseJuice;

    /// <summary>
    /// Semitone offsets indexed by currentPoints, used to raise the lamp sound pitch with each
    /// point.
    /// </summary>
    int[] majorScale = {  0, 2, 4, 5, 7, 9, 11, 12};

    /// <summary>
    /// Null means no round is live; DoCorrectButtonPressed checks this to ignore extra presses.
    /// </summary>
    Coroutine currentMoleHandler;

    /// <summary>
    /// Signed count that goes up one for each wrong-button round and down one for each
    /// correct-button round.
    /// </summary>
    int       numberOfMoreFailButtonsShown;

    Coroutine curtainShaker;

    void OnEnable() {
        mount.MountToPatient();

        skin.color = Patient.Get().data.skinColor;
        // Uses the skin color when the patient has no nose color.
        nose.color = Patient.Get().data.noseColor != null ? Patient.Get().data.noseColor : skin.color;

        ShakeCurtain(0);

        infoScreen.gameObject.SetActive(true);

        StopMole();
        controls.interactable = false;

        leftButtonFlipper.Show(leftButtonFlipper.panels[0]);
        rightButtonFlipper.Show(rightButtonFlipper.panels[0]);

        correctButton = null;

        leftTube.images.Map((i) => { i.enabled = false; });
        rightTube.images.Map((i) => { i.enabled = false; });

        foreach (var lamp in pointLamps) {
            lamp.sprite = lampOff;
        }
        currentPoints = 0;

        NewTask();

        var leftTuneImage   = leftTube.GetComponent<Image>();
        var rightTuneImage  = rightTube.GetComponent<Image>();

        // Tube fill follows the tween progress p, so both tubes fill on enable; Decouple drains
        // them the same way.
        this.Tween((p) => leftTuneImage.fillAmount  = p, 0.3f, 0.3f);
        this.Tween((p) => rightTuneImage.fillAmount = p, 0.3f, 0.3f);
    }

    public void ShakeCurtain(int amplitude) {
        // Any running shake is stopped and the curtain recentred first, so amplitude 0 just stills
        // it.
        if (curtainShaker != null) {
                StopCoroutine(curtainShaker);
                curtainShaker = null;

                curtain.localPosition = Vector3.zero;
        }

        if (amplitude != 0) {
            curtainShaker = StartCoroutine(DoShakeItem(curtain, amplitude));
        }
    }

    IEnumerator DoShakeItem(Transform item, int amplitude) {
        float waitBetweenShakes = 0.1f;

        var wait = new WaitForSeconds(waitBetweenShakes);
        // Integer halves split the amplitude around zero, and the +1 makes Range's exclusive upper
        // bound inclusive. Amplitude 4 gives offsets -2 to 2, and amplitude 3 gives -1 to 2.
        var minOffset = -1 * (amplitude / 2);
        var maxOffset = (amplitude + 1) / 2;

        while (true) {
            item.localPosition = new Vector3(
                UnityEngine.Random.Range(minOffset, maxOffset + 1), 
                UnityEngine.Random.Range(minOffset, maxOffset + 1), 
                0f
            );
            yield return wait;
        }
    }

    void StopMole() {
        if (currentMoleHandler != null) {
            StopCoroutine(currentMoleHandler);
            currentMoleHandler = null;
        }
    }

    void ResetPoints() {
        ShakeCurtain(0);
        currentPoints = 0;
        foreach (var lamp in pointLamps) {
            lamp.sprite = lampOff;
        }

        numberOfMoreFailButtonsShown = 0;
    }

    // Called from Unity
    public void NewTask() {
        ResetPoints();

        // ResetPoints clears the points, lamps, curtain shake and wrong-button count before the
        // loop starts.
        currentMoleHandler = StartCoroutine(ResumeWackamole());
    }

    IEnumerator ResumeWackamole() {
        // Misses restart at zero each time the loop restarts, including after every hit.
        int numberOfMisses = 0;

        correctLeftButton.Deselect();
        correctRightButton.Deselect();
        wrongLeftButton.Deselect();
        wrongRightButton.Deselect();

        correctButton = null;

        // Waits for both panels to return to their first face before unlocking the controls.
        yield return leftButtonFlipper.Show(leftButtonFlipper.panels[0]);
        yield return rightButtonFlipper.Show(rightButtonFlipper.panels[0]);

        controls.interactable = true;

        while (true) {
            yield return new WaitForSeconds(Random.Range(0.5f, 1f));

            correctButton = MathUtils.CoinFlip() ? correctLeftButton : correctRightButton;
            
            var numberOfCorrectUses = NumberOfCorrectUses();
            var numberOfFails       = NumberOfFails();
            // Wrong buttons appear only after the device has a correct use. The argument to Chance
            // is minus the count over 5: it starts at 0, rises by 0.2 with each correct-button
            // round (0.6 after three) and drops by 0.2 with each wrong-button round.
            var showFailButtonInstead = numberOfCorrectUses != 0 && MathUtils.Chance(-numberOfMoreFailButtonsShown / 5f);
            numberOfMoreFailButtonsShown += showFailButtonInstead ? 1 : -1;

            correctLeftButton .gameObject.SetActive(!showFailButtonInstead);
            correctRightButton.gameObject.SetActive(!showFailButtonInstead);
            wrongLeftButton   .gameObject.SetActive(showFailButtonInstead);
            wrongRightButton  .gameObject.SetActive(showFailButtonInstead);

            // Even in a wrong-button round, correctButton names the real button on the revealed
            // side, so a press on the wrong button never matches it.
            correctButton.interactable = true;
            if (correctButton == correctLeftButton) {
                leftButtonFlipper.alternateDirection = MathUtils.CoinFlip();
                yield return leftButtonFlipper.Toggle();
            }
            else {
                rightButtonFlipper.alternateDirection = MathUtils.CoinFlip();
                yield return rightButtonFlipper.Toggle();
            }

            // The window starts at 0.55 to 0.75 s with a net correct count of 0 and no points. A
            // net of 2 with 2 points gives a modifier of 0.5 / (5 * 1.4), about 0.07, so the
            // window is 0.12 to 0.32 s. Each earlier unanswered correct-button round in this loop
            // adds 0.1 s.
            var difficultyScalar    = Mathf.Max(0, numberOfCorrectUses - numberOfFails );
            var difficultyModifier  = 0.5f / ((1 + difficultyScalar * difficultyScalar) * (1f + currentPoints / 5f)); 

            yield return new WaitForSeconds(Random.Range(0.05f + difficultyModifier, 0.25f + difficultyModifier) + numberOfMisses * 0.1f);

            correctButton.interactable = false;
            if (correctButton == correctLeftButton) {
                yield return leftButtonFlipper.Toggle();
            }
            else {
                yield return rightButtonFlipper.Toggle();
            }
            correctButton = null;

            // Only unanswered correct-button rounds count as misses; ignoring a wrong button is
            // the right response.
            if (!showFailButtonInstead)
                numberOfMisses++;
        }
    }

    public void OnLeftCorrectButtonPressed() {
        StartCoroutine(DoCorrectButtonPressed(correctLeftButton, leftTube));
    }

    public void OnRightCorrectButtonPressed() {
        StartCoroutine(DoCorrectButtonPressed(correctRightButton, rightTube));
    }

    public IEnumerator DoCorrectButtonPressed(UIButton button, ImageSequencer tube) {
        // Presses made while no round is live are ignored, so each reveal is judged only once.
        if (currentMoleHandler == null)
            yield break;

        controls.interactable = false;

        StopMole();
        tube.RunSequence(0.08f);

        StartCoroutine(DoAccordeon());

        AudioHandler.Instance.eye.Play(1f);

        noseJuice.Play();

        yield return new WaitForSeconds(0.5f);
        // correctButton is never a wrong button, so a wrong-button press always fails, as does a
        // press after the round ends and correctButton is null.
        if (button == correctButton) {
            var numberOfLampsToTurnOn = 2;
            for (int i = 0; i < numberOfLampsToTurnOn; i++) {
                if (i != 0)
                    yield return new WaitForSeconds(0.3f);
                
                // pointLamps needs at least six entries.
                pointLamps[currentPoints].sprite = lampOn;
                currentPoints++;

                // Each lamp raises the pitch along majorScale as 0.4 times 2 to the power of
                // semitones over 12; at 2 points this is 0.4 * 2^(4/12), about 0.50.
                var pitch = 0.4f * Mathf.Pow(2f, majorScale[currentPoints] / 12f);
                turnLampSound.Play(pitchMultiplier: pitch);

                AudioHandler.Instance.kapokGain.Play(pitch * 1.2f);
            }

            // The curtain shake amplitude equals the current points.
            ShakeCurtain(currentPoints);

            // No new loop is started here; panels and points are reset only after the shutter
            // opens.
            if (currentPoints == 6) {
                OnExecutionFlowStarted();

                yield return new WaitForSeconds(0.5f);

                AudioHandler.Instance.completed.Play();

                yield return new WaitForSeconds(0.5f);

                ShakeCurtain(0);

                AddSuccesStats();

                yield return new WaitForSeconds(1f);

                MainUIHandler.Instance.deviceCardsShutter.Open();

                yield return new WaitForSeconds(1f);

                leftButtonFlipper.Show(leftButtonFlipper.panels[0]);
                rightButtonFlipper.Show(rightButtonFlipper.panels[0]);

                ResetPoints();
            }
            else {
                yield return new WaitForSeconds(0.5f);

                // A hit restarts the loop, which resets the miss count but keeps the points.
                currentMoleHandler = StartCoroutine(ResumeWackamole());
            }
        }
        else {
            AddFailStats();
            yield return new WaitForSeconds(0.75f);

            // A failure costs all points, because NewTask clears them before restarting the loop.
            NewTask();
        }
    }

    public void OnLeftFailButton() {
        StartCoroutine(DoCorrectButtonPressed(wrongLeftButton, leftTube));
    }

    public void OnRightFailButton() {
        StartCoroutine(DoCorrectButtonPressed(wrongRightButton, rightTube));
    }

    IEnumerator DoAccordeon() {
        float waitTime = 0.8f;
        // Sets frameRate to 0.8 divided by the sprite count, tying the middle animation to the 0.8
        // s box tween.
        accordionMiddle.frameRate = waitTime / accordionMiddle.sprites.Count;
        accordionMiddle.Resume();

        leftAccordeonBox.TweenLocalPosition(
            from:     Vector3.zero, 
            to:       new Vector3(8f, 0f, 0f), 
            duration: waitTime,
            playbackMode: TweenExtension.PlaybackMode.Forward,
            pixelPerfect: false,
            curve:    accordionAnimationCurve
        );

        // The boxes move 8 units apart in opposite directions; only the right tween is awaited
        // because both share the same duration and curve.
        yield return rightAccordeonBox.TweenLocalPosition(
            from:     Vector3.zero, 
            to:       new Vector3(-8f, 0f, 0f), 
            duration: waitTime,
            playbackMode: TweenExtension.PlaybackMode.Forward,
            pixelPerfect: false,
            curve:    accordionAnimationCurve
        );

        yield return new WaitForSeconds(0.2f);
    }

    //   ___ _                  _     _
    //  | _ \ |__ _ _  _ ___ _| |___| |
    //  |  _/ / _` | || (_-< V / -_) |
    //  |_| |_\__,_|\_, /__/\_/\___|_|
    //              |__/

    public override void OnTreatmentEnded() {
        controls.interactable = false;
        StopMole();
        // StopMole clears the handle, so later presses are ignored.
        StopAllCoroutines();
    }

    //   ___ _                  ___     _
    //  | _ \ |__ _ _  _ ___ __| \ \   / /_ _ _ _
    //  |  _/ / _` | || (_-</ _` |\ \ / / _` | '_|
    //  |_| |_\__,_|\_, /__/\__,_| \ V /\__,_|_|
    //              |__/           \_/

    public override void OnDeviceRemoved() {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    public override void Decouple() {
        // Stops the mole loop and effects before the base decouple. The tubes then drain from the
        // left tube's fill, which is applied to both.
        StopAllCoroutines();
        base.Decouple();

        leftButtonFlipper.Show(leftButtonFlipper.panels[0]);
        rightButtonFlipper.Show(rightButtonFlipper.panels[0]);

        var currentTubesFill = leftTube.GetComponent<Image>().fillAmount;

        var leftTuneImage   = leftTube.GetComponent<Image>();
        var rightTuneImage  = rightTube.GetComponent<Image>();

        this.Tween((p) => leftTuneImage.fillAmount  = Mathf.Lerp(currentTubesFill, 0f, p), 0.3f, 0f);
        this.Tween((p) => rightTuneImage.fillAmount = Mathf.Lerp(currentTubesFill, 0f, p), 0.3f, 0f);
    }
}
