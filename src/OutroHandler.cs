/*
 * Plays the end-of-game sequence as one coroutine. It fades to black, steps through a chain of
 * outro events shown as text with optional images, and rolls the credits. It then slides in the
 * end statistics panel until its OK button is selected, and finally fades back to the start
 * screen. RunCredits runs as a separate coroutine whose handle, runningCredits, is shared with
 * Update, so pressing Escape stops it and lets the outro carry on. Images requested during the
 * outro go through RequestShowImage, which spaces successive changes apart using
 * timeOfLastImageShown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OutroHandler : MonoBehaviour
{
    public Image blackBackground;
    public Image image;
    public Text text;

    public List<TitleAndDescriptionData> creditsData;
    public Text toOurParents;
    public Text creditsTitleDisplay;
    public Text creditsTextDisplay;
    public Transform creditsHolder;
    public GameObject fundingLogosHolder;
    public Material creditsMaterial;

    public EndStatistics endingStatistics;
    public UIButton endStatisticsOKButton;

    /// <summary>
    /// Null whenever the credits are not running; DoOutroFlow waits for it to become null, which
    /// happens when RunCredits finishes or when Escape stops it in Update.
    /// </summary>
    private Coroutine runningCredits;
    /// <summary>
    /// Time.time of the last image change, pushed forward by RequestShowImage so that later images
    /// queue behind it.
    /// </summary>
    public float timeOfLastImageShown;
    public void OnEnable()
    {
    }

    /// <summary>
    /// Each loop pass shows one event's text and applies its consequence at the moment its timing
    /// names: before the text, after the fade-in, or on the click. It then marks the event seen and
    /// asks it for the next one, ending when PickNextOrNull returns null.
    /// </summary>
    public IEnumerator DoOutroFlow(EventData data)
    {
        GameDataManager.Instance.gameOver = true;
        gameObject.SetActive(true);
        text.text = "";
        text.SetAlpha(0);
        yield return blackBackground.TweenAlpha(0,1,2);
        yield return new WaitForSeconds(1f);
        var nextOutroBit = data;
        MainUIHandler.Instance.SetCursorActive(false);
        while (nextOutroBit != null)
        {
            yield return new WaitForSeconds(0.5f);
            if(nextOutroBit.consequenceTiming == Consequence.ConsequenceTiming.BeforeText)
                nextOutroBit.ApplyConsequence();
            // While the image is not yet fully opaque, half a second more passes before the text
            // changes, giving a running ChangeImage fade time to progress.
            if (image.color.a < 1)
                yield return new WaitForSeconds(0.5f);
            yield return text.TweenAlpha(text.color.a, 0, 0.5f);
            // The trailing ">" line is added only when the event offers at least one choice.
            text.text = nextOutroBit.text.Translation() + (nextOutroBit.AvailableChoices().Count > 0 ? "\n\n>" : "");
            yield return text.TweenAlpha(0, 1, 0.5f);
            if(nextOutroBit.consequenceTiming == Consequence.ConsequenceTiming.AfterText)
                nextOutroBit.ApplyConsequence();
            yield return null;
            // Advances only on a left click or Space pressed on a frame after the text has
            // finished fading in.
            yield return new WaitUntil(()=> Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Space));
            if (nextOutroBit.consequenceTiming == Consequence.ConsequenceTiming.OnClick)
                nextOutroBit.ApplyConsequence();
            nextOutroBit.MarkSeenByPlayer();
            nextOutroBit = nextOutroBit.PickNextOrNull();
        }
        yield return text.TweenAlpha(1,0, 1f);
        yield return image.TweenAlpha(1,0, 1f);
        MusicHandler.Instance.PlayTrack(null);
        yield return new WaitForSeconds(1.5f);
        
        MainUIHandler.Instance.gameDisplay.material = creditsMaterial;
        toOurParents.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        toOurParents.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(1f);
        
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.theme, false, false);
        yield return new WaitForSeconds(0.2f);
        toOurParents.gameObject.SetActive(false);
        runningCredits = StartCoroutine(RunCredits());
        yield return new WaitWhile(()=>runningCredits != null);
        // These are hidden here as well because an Escape stop can leave the credit displays and
        // the logo holder active in the middle of an entry.
        fundingLogosHolder.SetActive(false);
        creditsTitleDisplay.gameObject.SetActive(false);
        creditsTextDisplay.gameObject.SetActive(false);
        MainUIHandler.Instance.gameDisplay.material = null;
        yield return new WaitForSeconds(1f);
        
        MainUIHandler.Instance.SetCursorActive(true);
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.endDay);
        endingStatistics.gameObject.SetActive(true);
        var endingStatisticsStartPos = endingStatistics.transform.localPosition;
        AudioHandler.Instance.bookOpen.Play();
        // Slides the statistics panel up from 360 units below its resting position over one
        // second.
        yield return endingStatistics.TweenLocalPosition(endingStatisticsStartPos - new Vector3(0, 360, 0), endingStatisticsStartPos, 1f, 0);
        
        // Blocks until the OK button reports selected; the start screen is shown before the panel
        // slides back down.
        yield return new WaitUntil(() => endStatisticsOKButton.selected);
        MainUIHandler.Instance.startScreenHandlerHandler.Show();
        AudioHandler.Instance.bookClose.Play();
        yield return endingStatistics.TweenLocalPosition(endingStatisticsStartPos, endingStatisticsStartPos - new Vector3(0, 360, 0), 1f, 0);
        endingStatistics.gameObject.SetActive(false);

        GameDataManager.Instance.gameOver = true;
        GameDataManager.Instance.gamePaused = true;
        MainUIHandler.Instance.SetInputRegions(false, true, true);
        yield return new WaitForSeconds(1f);
        yield return blackBackground.TweenAlpha(1,0,2);
        gameObject.SetActive(false);

    }

    public IEnumerator RunCredits()
    {
        creditsTitleDisplay.gameObject.SetActive(true);
        creditsTextDisplay.gameObject.SetActive(true);
        foreach (var data in creditsData)
        {
            // Sizes are reset for every entry because the second-to-last entry shrinks the text to
            // 16.
            creditsTitleDisplay.fontSize = 30;
            creditsTextDisplay.fontSize = 30;
            creditsTextDisplay.lineSpacing = 1.18f;
            
            creditsTitleDisplay.text = data.title.Translation();
            creditsTextDisplay.text = data.description.Translation();
            creditsTitleDisplay.TweenAlpha(0, 1, 0.1f);
            // Multi-line descriptions raise the holder to local Y 39; single-line ones sit at 0.
            if (creditsTextDisplay.text.Contains("\n"))
            {
                creditsHolder.SetLocalYPossition(39);
            }
            else
            {
                creditsHolder.SetLocalYPossition(0);
            }

            // The second-to-last entry (index 2 of a 4-entry list) also shows the funding logos,
            // which are hidden again after its 4 seconds.
            if (creditsData.IndexOf(data) ==(creditsData.Count-2))
            {
                creditsTextDisplay.fontSize = 16;
                fundingLogosHolder.SetActive(true);
            }
            yield return new WaitForSeconds(4f);
            fundingLogosHolder.SetActive(false);
        }

        runningCredits = null;
    }
    
    /// <summary>
    /// Example: with the last image shown at 10.0, a request at 10.4 moves the stamp to 11.5 and
    /// schedules ShowImage after 1 - (10.4 - 11.5) = 2.1 seconds. A request coming more than a
    /// second after the stamp shows at once. The delayed ShowImage sets the stamp back to the
    /// current time when it runs.
    /// </summary>
    public void RequestShowImage(Sprite sprite)
    {
        if (Time.time - timeOfLastImageShown > 1f)
        {
            ShowImage(sprite);
        }
        else
        {
            timeOfLastImageShown = 1.5f + timeOfLastImageShown;
            MainUIHandler.Instance.Invoke(()=> { ShowImage(sprite); },1f - (Time.time - timeOfLastImageShown));
        }
    }

    /// <summary>
    /// Fades the current image out from its present alpha over 0.5 s, swaps the sprite, then fades
    /// it in over 0.5 s.
    /// </summary>
    IEnumerator ChangeImage(Sprite sprite)
    {
        yield return image.TweenAlpha(image.color.a,0,0.5f);
        image.sprite = sprite;
        yield return image.TweenAlpha(0,1,0.5f);
    }

    void ShowImage(Sprite sprite)
    {
        timeOfLastImageShown = Time.time;
        StartCoroutine(ChangeImage(sprite));
    }
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Escape affects only the credits; a stopped coroutine never reaches its own reset, so the
        // handle is cleared here.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(runningCredits !=null)
                StopCoroutine(runningCredits);
            runningCredits = null;
        }
    }
}
