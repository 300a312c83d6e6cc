/*
 * Shows messages on a text display, either letter by letter through TextUtils.WriteOutLetters or
 * all at once, and swaps in tooltips while nothing is being written. Every message goes through
 * Write, which drops it when its priority is too low and otherwise stops the running coroutines
 * and starts DoWriting. DoWriting runs the interrupted message's pending completion before caching
 * its own, then sets the time after which Update clears the finished text. LateUpdate shrinks line
 * spacing so text fits a height of 78 and drives the scroll slider when it still does not.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TextMonitor : MonoBehaviour
{
    [SerializeField]
    private Text textDisplay;
    public Text tooltipDisplay;
    private const bool canShowTooltips = true; 
    /// <summary>
    /// Completion callback of the message being written; kept so an interrupting message can still
    /// run it, and cleared once writing ends.
    /// </summary>
    private Action cachedOnComplete;
    private Priority priorityOfCurrentMessage;
    /// <summary>
    /// Time.time after which Update clears a finished, nonempty display.
    /// </summary>
    private float timeToDelete;
    public AudioSource writingAudio;
    /// <summary>
    /// Random offset picked per audible message; OnTextProgress scales it by progress, so with 0.2
    /// the pitch goes from 1.3 to 1.5.
    /// </summary>
    private float pitchChange;
    public Slider slider;
    public RectTransform scrollContainer;

    public bool isCurrentlyWriting { get; private set; }

    public YieldInstruction WriteOutOneLetterAtATime(string text, Priority priority = Priority.Low, float lifeTIme = 10000f, Action<int> OnLetterWritten = null,
        Action OnPause = null, Action OnResumeFromPause = null, Action OnComplete = null, Action<string> onSkippedMessage = null, TextAnchor textAlignment = TextAnchor.UpperLeft, bool addWritingAudio = true)
   {
        // Delegate + combines even when the caller passed null, so pause and completion always
        // silence the audio.
        if (addWritingAudio)
        {
            this.pitchChange = UnityEngine.Random.Range(-.2f, .2f);
            var writing = Write(text, priority, false, lifeTIme, OnLetterWritten, OnPause + this.PauseAudio, OnResumeFromPause + this.ResumeAudio, OnComplete + this.PauseAudio, onSkippedMessage, textAlignment);
            // After Write, whose start runs an interrupted message's completion and so its PauseAudio.
            this.ResumeAudio();
            return writing;

        }
        else
        {
            return this.Write(text, priority, false, lifeTIme, OnLetterWritten, OnPause, OnResumeFromPause, OnComplete, onSkippedMessage, textAlignment);
        }
    }

    private void PauseAudio()
    {
        writingAudio.volume = 0;
    }
    private void ResumeAudio()
    {
        writingAudio.volume = 0.15f;
    }

    public void DisplayInstantly(string text, Priority priority = Priority.Low, float lifeTIme = 10000f, Action onComplete = null, TextAnchor textAllignment = TextAnchor.UpperLeft)
    {
        Write(text, priority, true, lifeTIme, null, null, null, onComplete, null, textAllignment);
    }

    public void DisplayInstantlyDebugOnly(string text)
    {
        this.textDisplay.text = text;
    }

    public YieldInstruction Clear(Priority priority = Priority.UltraHigh)
    {
        // The message is instant, so the completion runs before this returns and resets the
        // priority to None, letting any later message pass the check in Write.
        return Write("", priority, true, 10000f, null, null, null, () => { this.priorityOfCurrentMessage = Priority.None; });


    }

    public void ForceClear()
    {
        // Clearing the flag first lets an UltraHigh clear pass even while an UltraHigh message is
        // still writing.
        this.isCurrentlyWriting = false;
        this.Clear();
    }

    private YieldInstruction Write(string text, Priority priority = Priority.Low, bool instant = false, float lifeTime = 10000f, 
        Action<int> OnLetterWritten = null, Action OnPause = null, Action OnResumeFromPause = null, Action OnComplete = null,
        Action<string> onSkippedMessage = null, TextAnchor textAllignment = TextAnchor.UpperLeft)
    {
        // Uses the enum order: with High current, Low is dropped; an equal priority is accepted
        // only after the current message has finished writing. A dropped message returns null.
        if (priority < this.priorityOfCurrentMessage || priority == this.priorityOfCurrentMessage && this.isCurrentlyWriting)
        {
            Debug.Log("Message IGNORED because of priority level (" + priority + ") :" + text);
            return null;
        }
        this.priorityOfCurrentMessage = priority;
        StopAllCoroutines();
        return StartCoroutine(this.DoWriting(text, instant, lifeTime, OnLetterWritten, OnPause, OnResumeFromPause, OnComplete, 
            onSkippedMessage, textAllignment));
    }

    private IEnumerator DoWriting(string text, bool instant = false, float lifeTime = 10000f,
        Action<int> OnLetterWritten = null, Action OnPause = null, Action OnResumeFromPause = null, Action OnComplete = null, 
        Action<string> onSkippedMessage = null, TextAnchor textAllignment = TextAnchor.UpperLeft)
    {

        this.slider.value = 0;
        this.textDisplay.lineSpacing = LocalizedFontHandler.normalLineSpacing;
        this.DoHideToolTip();
        this.isCurrentlyWriting = true;
        // Only set while a message was cut off mid-writing, so its listeners still get their
        // completion.
        this.cachedOnComplete?.Invoke();
        this.cachedOnComplete = OnComplete;

        this.textDisplay.alignment = textAllignment;

        if (instant)
        {
            this.textDisplay.text = text;
            OnComplete?.Invoke();
        }
        else
        {
            yield return StartCoroutine(TextUtils.WriteOutLetters(this.textDisplay, text, false, OnLetterWritten, OnPause, OnResumeFromPause, OnComplete, onSkippedMessage, OnTextProgress));
        }
        this.cachedOnComplete = null;
        this.isCurrentlyWriting = false;
        // The lifetime counts from the end of writing, not from its start.
        this.timeToDelete = Time.time + lifeTime;

    }

    private void OnTextProgress(float progress)
    {
        // Past half the text, the slider jumps to its end so the scrolled view follows the newest
        // lines.
        if (progress > .5f && this.slider.gameObject.activeInHierarchy)
        {
            this.slider.value = 1;
        }
        this.writingAudio.pitch = 1.3f + progress * this.pitchChange;
    }

    private void HandleLineSpacing(Text text, float minSpacing)
    {
        // Each pass lowers spacing by 0.1, or 0.05 for high-resolution languages; at or below
        // minSpacing it is clamped and the loop stops, e.g. 1.5, 1.4, 1.3, then 1.2 for the main
        // text.
        while (text.preferredHeight > 78)
        {
            var spacingChange = text.lineSpacing - (LocalizedFontHandler.IsHighRessLanguage ? .05f : .1f);
            if (spacingChange <= minSpacing)
            {
                text.lineSpacing = minSpacing;
                break;
            }
            text.lineSpacing = spacingChange;
        }
    }

    private void Update()
    {
        if (!this.isCurrentlyWriting && this.textDisplay.text != "" && this.timeToDelete < Time.time)
        {
            this.Clear();
        }
    }

    private void LateUpdate()
    {
        // DoWriting and RequestShowToolTip reset spacing to normal, so each new text starts
        // unshrunk.
        this.HandleLineSpacing(this.textDisplay, LocalizedFontHandler.IsHighRessLanguage ? .9f : 1.2f);
        this.HandleLineSpacing(this.tooltipDisplay, 0);
        if (this.scrollContainer.rect.height > 78)
        {
            this.slider.gameObject.SetActive(true);

            if (Input.GetAxis("Mouse ScrollWheel") != 0 && MainUIHandler.Instance.MousePosition().x > 100)
            {
                this.slider.value -= Input.GetAxis("Mouse ScrollWheel");
            }
            // E.g. height 120 and slider 0.5 give 36 + (int)(46 * 0.5) = 59.
            var pos = 36 + (int)(Mathf.Max(0f, scrollContainer.rect.height - 74) * this.slider.value);
            this.scrollContainer.SetLocalYPossition(pos);
        }
        else
        {
            this.slider.value = 0;
            this.slider.gameObject.SetActive(false);
            this.scrollContainer.SetLocalYPossition(36);
        }
    }

    public void RequestShowToolTip(string tooltip)
    {
        // Tooltips give way to a message being written; DoWriting also hides any shown tooltip
        // when it starts.
        if (this.isCurrentlyWriting)
        {
            return;
        }
        this.tooltipDisplay.lineSpacing = LocalizedFontHandler.normalLineSpacing;
        this.tooltipDisplay.text = tooltip;
        this.tooltipDisplay.enabled = true;
        this.textDisplay.enabled = false;
    }

    public void HideToolTip(string tip, float delay)
    {
        this.Invoke(() => DoHideToolTip(tip), delay);
    }

    private void DoHideToolTip(string tip = null)
    {
        // Hides only when the tip matches the shown text, or none is given, so a delayed hide for
        // an older tooltip leaves a newer one visible.
        if (tip == this.tooltipDisplay.text || String.IsNullOrEmpty(tip))
        {
            this.tooltipDisplay.text = "";
            this.tooltipDisplay.enabled = false;
            this.textDisplay.enabled = true;
        }
    }
}
