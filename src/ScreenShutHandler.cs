/*
 * Slides a shutter graphic between a closed and an open local position, both offset from where the
 * shutter sits at Awake. Open and Close only record the wanted state and hand back a coroutine
 * that ends once the shutter reaches that state. Update starts the tween when the current and
 * wanted states differ. The tween's completion callbacks, OnOpened and OnClosed, set the resting
 * state. SetInstant jumps straight to a state without animating, and while a tutorial is shown
 * outside treatment, opening can be refused by the requireToOpen list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenShutHandler : MonoBehaviour
{
    public AudioInfo onClosedAudio;
    public AudioInfo onOpenedAudio;

    private enum State
    {
        None,
        IdleOpen,
        IdleClosed,
        Opening,
        Closing
    }

    private const float SHUTTER_DURATION = 0.4f;

    public Graphic shutter;
    public Image display;
    public Color error;
    public Color notice;
    public Color off;
    public string message;

    public bool playAudio = true;
    public float durationScale = 1;

    [SerializeField]
    bool isOpenFromStart;

    /// <summary>
    /// Starts as IdleClosed; desiredState starts as None, the enum's first member, so Update does
    /// nothing until a request arrives.
    /// </summary>
    State currentState = State.IdleClosed;
    State desiredState;

    public Vector2 openPosition = new Vector2(0, 131);
    public Vector2 closedPosition = new Vector2(0, 0);

    public List<Requirement> requireToOpen;

    public bool isOpen => currentState == State.IdleOpen;
    public bool isClosed => currentState == State.IdleClosed;
    /// <summary>
    /// Update sets desiredState to None when it starts a move, so this is true only after an
    /// animated move has finished and no new request is pending.
    /// </summary>
    public bool isResting => desiredState == State.None && (isOpen || isClosed);

    public AnimationCurve openingMovement;
    public AnimationCurve closingMovement;

    /// <summary>
    /// Captured in Awake; open and closed positions are added to it, e.g. a start of (10, 5) and
    /// openPosition (0, 131) puts the open shutter at (10, 136).
    /// </summary>
    Vector2 startPosition;

    /// <summary>
    /// Repeated Open or Close calls return the same running wait coroutine instead of starting
    /// another; each is cleared when its wait ends.
    /// </summary>
    Coroutine cachedWaitForClosed;
    Coroutine cachedWaitForOpened;

    void Awake()
    {
        startPosition = shutter.transform.localPosition;
        shutter.transform.localPosition = currentState == State.IdleOpen ? openPosition + startPosition : closedPosition + startPosition;
        if (isOpenFromStart)
        {
            currentState = State.IdleOpen;
            shutter.transform.localPosition = openPosition + startPosition;
            return;
        }
        currentState = State.IdleClosed;
        shutter.transform.localPosition = closedPosition + startPosition;
    }
    public Coroutine Set(bool open)
    {
        if (open) { return Open(); }
        else { return Close(); }
    }

    public void SetInstant(bool open)
    {
        if (open)
        {
            // Stops this component's running coroutines, including pending waits, so the cached
            // handles are cleared to let later calls start fresh ones.
            StopAllCoroutines();
            cachedWaitForClosed = cachedWaitForOpened = null;

            currentState = State.IdleOpen;
            desiredState = State.IdleOpen;
            shutter.gameObject.SetActive(true);
            shutter.transform.localPosition = openPosition + startPosition;
        }
        else
        {
            currentState = State.IdleClosed;
            desiredState = State.IdleClosed;
            shutter.transform.localPosition = closedPosition + startPosition;
        }
        // Truncates the position to whole units, e.g. a y of 130.7 becomes 130.
        shutter.transform.localPosition = new Vector2((int)shutter.transform.localPosition.x, (int)shutter.transform.localPosition.y);
    }

    public Coroutine Close()
    {
        // Returns null only when already closed with no other request; during an opening move
        // desiredState is None, so the close request is still recorded.
        if (currentState == State.IdleClosed && desiredState == State.IdleClosed) { return null; }

        desiredState = State.IdleClosed;
        if (cachedWaitForClosed == null)
        {
            cachedWaitForClosed = StartCoroutine(WaitForClosed());
        }
        return cachedWaitForClosed;
    }
    public Coroutine Open()
    {
        if (currentState == State.IdleOpen && desiredState == State.IdleOpen) { return null; }
        // Requirements are checked only outside treatment while the tutorial is shown; one failing
        // requirement refuses the open, returns null and leaves the state unchanged.
        if (!DeviceSelector.isInTreatment && MainUIHandler.Instance.eventHandler.showTutorial)
        {
            foreach (var req in requireToOpen)
            {
                if (!req.Evaluate())
                {
                    return null;
                }
            }
        }

        desiredState = State.IdleOpen;
        if (cachedWaitForOpened == null)
        {
            cachedWaitForOpened = StartCoroutine(WaitForOpen());
        }
        return cachedWaitForOpened;
    }

    IEnumerator WaitForClosed()
    {
        // Polls once per frame, so callers can yield on the returned coroutine until OnClosed sets
        // IdleClosed.
        while (currentState != State.IdleClosed)
        {
            yield return null;
        }
        cachedWaitForClosed = null;
    }
    IEnumerator WaitForOpen()
    {
        while (currentState != State.IdleOpen)
        {
            yield return null;
        }
        cachedWaitForOpened = null;
    }

    void OnClosed()
    {
        // Plays only when an audio asset is assigned.
        if (playAudio && onClosedAudio.GetAudio() != null)
        {
            onClosedAudio.Play();
        }
        currentState = State.IdleClosed;
    }
    void OnOpened()
    {
        if (playAudio && onOpenedAudio.GetAudio() != null)
        {
            onOpenedAudio.Play();
        }
        currentState = State.IdleOpen;
    }

    public void BlinkWarning()
    {
        // As p rises, (int)(p * 5) steps through 0 to 4, so the display alternates error and off
        // in bands; e.g. p = 0.3 gives 1, which is odd, so the colour is off.
        this.Tween(p => display.color = ((int)(p * 5) % 2) == 0 ? error : off, 1.0f, 0.0f);
    }

    void Update()
    {
        // A request made during a move is not lost: e.g. Close during Opening leaves desiredState
        // IdleClosed, and once OnOpened sets IdleOpen, the next Update starts closing.
        if (currentState == desiredState || currentState == State.Opening || currentState == State.Closing)
        {
            return;
        }

        if (desiredState == State.IdleOpen)
        {
            currentState = State.Opening;
            // Clearing the request here lets a new request made during the move be seen after it
            // ends.
            desiredState = State.None;
            if (playAudio)
            {
                AudioHandler.Instance.openShutter.Play();
            }
            shutter.gameObject.SetActive(true);
            // The tween always runs from the full closed position to the open one, whatever the
            // shutter's current position.
            shutter.TweenLocalPosition(closedPosition + startPosition, openPosition + startPosition, SHUTTER_DURATION * durationScale, 0.0f, true, openingMovement, TweenExtension.PlaybackMode.Forward, onComplete: OnOpened);
        }
        else if (desiredState == State.IdleClosed)
        {
            currentState = State.Closing;
            desiredState = State.None;
            if (playAudio)
            {
                AudioHandler.Instance.closeShutter.Play();
            }
            shutter.gameObject.SetActive(true);
            shutter.TweenLocalPosition(openPosition + startPosition, closedPosition + startPosition, SHUTTER_DURATION * durationScale, 0.0f, true, closingMovement, TweenExtension.PlaybackMode.Forward, onComplete: OnClosed);
        }

    }
}
