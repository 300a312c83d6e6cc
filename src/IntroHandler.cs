/*
 * Plays the opening sequence for a new game and then starts the first day. Start either runs the
 * chain of coroutines or, when the tutorial is off or an event has already been seen, ends at
 * once. The chain runs disclaimer (first launch only), scrolling title with difficulty choice,
 * story letters and faxes, and finally the lid the player slides open. Each part records the
 * object it shows and builds the next part as an iterator, and SkipIntro uses those two fields to
 * jump ahead. OnIntroEnded is the single exit: it restores the cursor, starts the day and destroys
 * this object.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IntroHandler : MonoBehaviour
{
    /// <summary>
    /// Full-screen fade layer shared by all parts; alpha 1 hides the scene.
    /// </summary>
    public Image blackOverlay;
    public ColorData gameBlack;

    public Image scroller;
    public AnimationCurve scrollerCurve;

    public AudioListenerVolumeMonitor volumeMonitor;

    public Text disclaimer;

    public Image logo1;
    public Image logo2;
    public MindScannersMazeIntroElement firstInnerMazeElement;
    public MindScannersMazeIntroElement firstOuterMazeElement;

    public Image stars;
    public Image moon;

    /// <summary>
    /// Holds the difficulty buttons; it is only interactable while the scroll intro waits for a
    /// choice.
    /// </summary>
    public CanvasGroup difficulties;

    public GameObject storyIntroObject;
    public LetterHandler introLetterHandler;
    public EventData introLetterData;
    public EventData introFaxData;
    public FaxHandler fax;
    public AnimationCurve letterInCurve;
    public AnimationCurve letterOutCurve;

    public Image lid;
    public GameObject lidContainer;
    public Slider lidSlider;

    public enum SkipType 
    {
        NoSkip,
        Cut,
        SpeedUp
    }

    /// <summary>
    /// Each part sets this when it begins; the scroll part makes it unskippable once the logo is
    /// shown.
    /// </summary>
    public SkipType currentSkipType = SkipType.Cut;

    /// <summary>
    /// Null when no part is running, which makes SkipIntro do nothing.
    /// </summary>
    Coroutine currentIntroRoutine;
    public GameObject currentIntroObject;
    /// <summary>
    /// Built by each part when it starts; a C# iterator does not run until StartCoroutine is called
    /// on it.
    /// </summary>
    public IEnumerator nextIntroPart;

    /// <summary>
    /// Set by ChooseDifficulty; the scroll intro waits on it.
    /// </summary>
    bool difficultySelected = false;


    /// <summary>
    /// On the first scene load without an intro, the start screen is shown and faded in; in every
    /// non-intro case the intro ends immediately.
    /// </summary>
    void Start()
    {
        if (MainUIHandler.Instance.eventHandler.showTutorial && !GameDataManager.Instance.state.eventInfoHandler.IsAnyEventsSeen())
            DoIntro();
        else
        {
            if (GameDataManager.numberOfSceneLoads == 0)
            {
                MainUIHandler.Instance.startScreenHandlerHandler.ShowInstant();
                MainUIHandler.Instance.SetOverlayColor(1f);
                MainUIHandler.Instance.FadeToGame();
            }
            MainUIHandler.Instance.SetOverlayColor(1f);
            OnIntroEnded();
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Stops the running part, destroys its object and starts whatever part it had queued, or ends
    /// the intro when none was queued.
    /// </summary>
    public void SkipIntro()
    {
        if (currentIntroRoutine != null)
        {
            StopCoroutine(currentIntroRoutine);
            Destroy(currentIntroObject);
            if (nextIntroPart != null)
                currentIntroRoutine = StartCoroutine(nextIntroPart);
            else
                OnIntroEnded();
        }
    }

    void OnIntroEnded()
    {
        MainUIHandler.Instance.SetCursorActive(true);
        currentIntroRoutine = null;
        // Deactivated before StartNewDay and destroyed afterwards, so this object no longer runs
        // or takes input once the day starts.
        gameObject.SetActive(false);
        MainUIHandler.Instance.StartNewDay();
        Destroy(gameObject);
    }

    /// <summary>
    /// Cursor and input regions are disabled until a part explicitly turns them back on.
    /// </summary>
    void DoIntro()
    {
        currentSkipType = SkipType.Cut;
        MainUIHandler.Instance.SetOverlayColor(1f);
        MainUIHandler.Instance.SetCursorActive(false);
        MainUIHandler.Instance.SetInputRegions(false, false, false);

        // Only a first launch forces the overlay to pure black; a reload keeps its current colour.
        if (GameDataManager.numberOfSceneLoads == 0)
            blackOverlay.color = Color.black;

        blackOverlay.SetAlpha(1f);

        // The disclaimer is shown only on the first launch; reloads start at the scrolling title.
        if (GameDataManager.numberOfSceneLoads == 0)
            currentIntroRoutine = StartCoroutine(DoDisclaimerIntro());
        else
            currentIntroRoutine = StartCoroutine(DoScrollIntro());
    }

    IEnumerator DoDisclaimerIntro()
    {
        currentIntroObject = disclaimer.gameObject;
        // Queued before showing anything, so a skip during the disclaimer lands on the scroll
        // intro.
        nextIntroPart = DoScrollIntro();

        disclaimer.gameObject.SetActive(true);
        yield return disclaimer.TweenAlpha(0f, 1f, 1.5f);

        yield return new WaitForSeconds(4f);

        yield return disclaimer.TweenAlpha(1f, 0f, 1.5f);
        disclaimer.gameObject.SetActive(false);
        Destroy(currentIntroObject);

        // On a normal finish the next part is started here, as SkipIntro would.
        currentIntroRoutine = StartCoroutine(nextIntroPart);
    }

    IEnumerator DoScrollIntro()
    {
        currentSkipType = SkipType.SpeedUp;
        currentIntroObject = scroller.gameObject;
        // The story part is queued now, so skipping at any point here, including before a
        // difficulty is chosen, moves on to the story.
        nextIntroPart = DoStoryIntro();

        scroller.gameObject.SetActive(true);
        moon.GetComponent<UIButton>().interactable = false;
        blackOverlay.SetAlpha(1f);

        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.theme, false, false, 1f, false);
        yield return new WaitForSeconds(0.5f);

        yield return blackOverlay.TweenAlpha(1f, 0f, 1f);

        yield return new WaitForSeconds(2f);

        // Scroller and moon move over the same 18 seconds with the same curve, so they stay in
        // step.
        var duration = 18f;
        scroller.TweenLocalPosition(
            new Vector3(0f, -180f, 0f),
            new Vector3(0f, -1260f, 0f),
            duration,
            0f,
            relativePosition: true,
            curve: scrollerCurve,
            playbackMode: TweenExtension.PlaybackMode.Forward);

        moon.TweenLocalPosition(
            new Vector3(-1f, -100f, 0f),
            new Vector3(-1f, 31f, 0f),
            duration,
            0f,
            relativePosition: true,
            curve: scrollerCurve,
            playbackMode: TweenExtension.PlaybackMode.Forward);
        stars.StartCoroutine(MainUIHandler.Instance.DoFlicker(stars));

        // The first logo appears 14.6 seconds into the 18 second scroll, and the second 3 seconds
        // later.
        yield return new WaitForSeconds(14.6f);
        logo1.gameObject.SetActive(true);
        firstOuterMazeElement.Begin();
        logo1.TweenAlpha(0f, 1f, 0f);

        yield return new WaitForSeconds(3f);

        logo2.gameObject.SetActive(true);
        logo2.TweenAlpha(0f, 1f, 1f);

        // From here the part cannot be skipped, and the time scale is reset to normal speed.
        currentSkipType = SkipType.NoSkip;
        Time.timeScale = 1f;

        yield return new WaitForSeconds(0.5f);

        firstInnerMazeElement.Begin();

        logo2.StartCoroutine(MainUIHandler.Instance.DoFlicker(logo2));

        yield return new WaitForSeconds(0.5f);

        MainUIHandler.Instance.SetCursorActive(true);

        moon.GetComponent<UIButton>().interactable = true;
        difficulties.interactable = true;
        yield return this.Tween((p) => { difficulties.alpha = p; }, 2f);
        // Blocks until ChooseDifficulty is called by one of the buttons.
        yield return new WaitUntil(() => difficultySelected);
        difficulties.interactable = false;

        // Scrolls the scroller up by 200 units while the screen fades to the game black.
        scroller.TweenLocalPosition(
            new Vector3(0f, -1260f, 0f),
            new Vector3(0f, -1060f, 0f),
            2f,
            0f,
            relativePosition: true,
            curve: AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
            playbackMode: TweenExtension.PlaybackMode.Forward);

        // Switches the overlay to the game's black before fading it in.
        blackOverlay.color = gameBlack;
        yield return blackOverlay.TweenAlpha(0f, 1f, 2f);

        // Silences the music before the story begins.
        MusicHandler.Instance.PlayTrack(null, true, true, 1f, false);

        yield return new WaitForSeconds(1f);

        Destroy(currentIntroObject);

        currentIntroRoutine = StartCoroutine(nextIntroPart);
    }

    IEnumerator DoStoryIntro()
    {
        currentSkipType = SkipType.Cut;
        Time.timeScale = 1f;

        blackOverlay.color = gameBlack;
        blackOverlay.SetAlpha(0);

        currentIntroObject = storyIntroObject;
        // Queues the lid flow, so skipping the story goes straight to the lid.
        nextIntroPart = DoLidFlow();

        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.intro);

        // Follows each letter's first choice until one has no choices or leads to no event. The
        // field ends up null.
        while (introLetterData != null)
        {
            yield return new WaitForSeconds(1f);
            
            yield return storyIntroObject.GetComponent<FaxHandler>().StartCoroutine(DoLetterFlowWithFade(introLetterHandler));

            // Moves to the first choice's event, or ends the loop when the letter has no choices.
            introLetterData = introLetterData.choices.Count > 0 ? introLetterData.choices.First().eventData : null;
        }

        yield return new WaitForSeconds(0.5f);

        MusicHandler.Instance.PlayTrack(null, true, true, 1f, false);
        yield return new WaitForSeconds(1.5f);

        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu, true, true, 1f, false);

        // Each fax waits for the skip key before advancing to its first choice.
        while (introFaxData != null)
        {
            yield return fax.ShowFax(introFaxData.text.Translation(), introFaxData.secondaryText.Translation(), introFaxData.speaker.paperType);
            yield return InputHandler.WaitUntilSkipKey();
            introFaxData = introFaxData.choices.Count > 0 ? introFaxData.choices.First().eventData : null;
            // Passing true signals that this is the last fax in the chain.
            yield return fax.RemoveFax(introFaxData == null);
            yield return new WaitForSeconds(1f);
        }

        Destroy(currentIntroObject);
        currentIntroRoutine = StartCoroutine(nextIntroPart);
    }

    /// <summary>
    /// The last part, so nothing is queued and skipping it ends the intro directly.
    /// </summary>
    IEnumerator DoLidFlow()
    {
        currentIntroObject = lidContainer;
        // With no next part queued, a skip here falls through to OnIntroEnded in SkipIntro.
        nextIntroPart = null;

        blackOverlay.SetAlpha(0);
        blackOverlay.enabled = false;
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu, true, true, 1f, false);

        MainUIHandler.Instance.SetCursorActive(true);
        lidContainer.SetActive(true);
        yield return MainUIHandler.Instance.FadeToGame();

        // Waits until the player drags the slider to its maximum.
        yield return new WaitWhile(() => lidSlider.value < 1f);
        yield return new WaitForSeconds(0.2f);

        AudioHandler.Instance.openShutter.Play(1f, 0.5f);
        // Slides the lid up by 350 units over 1.25 seconds to reveal the scene.
        yield return lid.TweenLocalPosition(Vector2.zero, new Vector2(0, 350f), 1.25f, 0f, true, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), TweenExtension.PlaybackMode.Forward, null, null, null, true);

        Destroy(currentIntroObject);
        // Cleared before ending so a late skip call does nothing.
        currentIntroRoutine = null;
        OnIntroEnded();
    }

    /// <summary>
    /// Slides the image in from 360 units below its current position, waits for the skip key, then
    /// slides it 360 units up and hides it.
    /// </summary>
    public IEnumerator DoLetterFlowWithTween(Image letter)
    {
        letter.gameObject.SetActive(true);

        AudioHandler.Instance.pageTurn.Play();
        yield return letter.TweenLocalPosition(letter.transform.localPosition + new Vector3(0, -360f, 0),
                                           letter.transform.localPosition,
                                           0.75f,
                                           relativePosition: true,
                                           curve: letterInCurve);
        yield return InputHandler.WaitUntilSkipKey();

        // The first tween has returned the letter to its starting position, so this tween starts
        // from there.
        yield return letter.TweenLocalPosition(letter.transform.localPosition,
                                               letter.transform.localPosition + new Vector3(0, 360f, 0),
                                               0.75f,
                                               relativePosition: true,
                                               curve: letterOutCurve);
        letter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the letter built from the current introLetterData behind the overlay, fades the
    /// overlay out over 2 seconds, waits for the skip key, and fades it back over 1 second.
    /// </summary>
    public IEnumerator DoLetterFlowWithFade(LetterHandler handler)
    {
        var letter = handler.SetUpPaper(introLetterData);
        letter.gameObject.SetActive(true);

        yield return blackOverlay.TweenAlpha(1f, 0f, 2f);
        yield return InputHandler.WaitUntilSkipKey();

        yield return blackOverlay.TweenAlpha(0f, 1f, 1f);
        letter.gameObject.SetActive(false);
        // Clears the overlay after the letter is hidden; the next letter's fade sets it to fully
        // opaque again.
        blackOverlay.SetAlpha(0);
    }

    /// <summary>
    /// Stores the difficulty (-1, 0 or 1), applies its money and maintenance changes, and releases
    /// the scroll intro's wait.
    /// </summary>
    public void ChooseDifficulty(int difficulty)
    {
        GameDataManager.Instance.state.difficulty = difficulty;
        GameDataManager.Instance.OnDifficultySet();
        difficultySelected = true;
    }
}
