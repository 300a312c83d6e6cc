/*
 * Animates a speaking mouth from a list of sprites and plays a voice clip whose volume follows the
 * animation. Element 0 of speachAnimation is the closed mouth, and it is replaced by the sprite
 * for the current expression. Expressions that need an open mouth shift the shown frame by half
 * the list. Speak passes callbacks to a TextMonitor, which writes text letter by letter and calls
 * back to move the mouth, pause, resume and finish. The clip starts playing in OnEnable and is
 * silenced by setting its volume to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Mouth : MonoBehaviour
{
    [HideInInspector]
    public float pitch = 1;

    public AudioInfo voice;
    private AudioSource source;

    /// <summary>
    /// Set by SetExpression. When true, UpdateCurrentFrame offsets the frame by half the animation
    /// length.
    /// </summary>
    bool moodRequiresOpenMouth;

    [SerializeField]
    private Face.Expression currentExpression;

    public float animationSpeed = 0.145f;
    public List<Sprite> speachAnimation;
    int animationProgress;
    /// <summary>
    /// Flips on every animation step, and the voice is raised only on steps where it becomes true.
    /// </summary>
    public bool speechRequiresOpenMouth { get; private set; }

    /// <summary>
    /// Assigning closed overwrites element 0 of the list itself, so the expression's sprite becomes
    /// the first frame of the animation.
    /// </summary>
    Sprite closed { get => speachAnimation[0]; set => speachAnimation[0] = value; }
    public Sprite neutral;
    public Sprite happy;
    public Sprite angry;
    public Sprite sad;

    Image image;

    float timeOfLastMouthMovement;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        source.clip = voice.GetAudio();
        // The clip starts muted and is made audible only while speaking.
        source.volume = 0;

        image = GetComponent<Image>();
    }

    void Start()
    {
        source.pitch = voice.GetCombinedPitch(pitch);
    }

    private void OnEnable()
    {
        source.Play();
    }

    void Update()
    {
    }

    public void SetExpression(Face.Expression expression, bool hasPersonality = true)
    {
        currentExpression = expression;
        moodRequiresOpenMouth = false;
        switch (currentExpression)
        {
            case Face.Expression.Neutral:
                closed = neutral; break;
            case Face.Expression.Angry:
                closed = angry;   break;
            case Face.Expression.Happy:
                closed = happy;   break;
            case Face.Expression.Sad:
                closed = sad; break;
            case Face.Expression.Sleepy:
                closed = neutral; break;
            case Face.Expression.Sceptical:
                closed = neutral; break;
            case Face.Expression.Unwilling:
                closed = neutral; break;
            case Face.Expression.Worried:
                closed = neutral; break;
            case Face.Expression.Defeated:
                closed = neutral; break;
            case Face.Expression.Frightened:
                closed = angry; break;
            case Face.Expression.Anxious:
                closed = angry; break;
            case Face.Expression.Denial:
                closed = angry; break;
            case Face.Expression.Malicious:
                closed = happy; break;
            case Face.Expression.Secretive:
                closed = happy; break;
            case Face.Expression.Compliant:
                closed = happy; break;
            case Face.Expression.Adorable:
                closed = happy; break;
            case Face.Expression.Peaceful:
                closed = happy; break;
            case Face.Expression.Sour:
                closed = sad; break;
            case Face.Expression.Disappointed:
                closed = sad; break;
            case Face.Expression.Upset:
                closed = sad; break;
            case Face.Expression.Mourning:
                closed = sad; break;
            case Face.Expression.Surprised:
                moodRequiresOpenMouth = true; break;
            case Face.Expression.Shouting:
                closed = angry; moodRequiresOpenMouth = true;  break;
            case Face.Expression.Stunned:
                moodRequiresOpenMouth = true; break;
            case Face.Expression.Disgusted:
                closed = sad; break;
            case Face.Expression.Enthusiastic:
                closed = happy; moodRequiresOpenMouth = true; break;
            case Face.Expression.Relieved:
                moodRequiresOpenMouth = true; break;
            case Face.Expression.Dead:
                moodRequiresOpenMouth = true; break;
            case Face.Expression.Grieving:
                closed = angry; break;
            case Face.Expression.Disbelieve:
                moodRequiresOpenMouth = true; closed = sad; break;
            case Face.Expression.Terrified:
                moodRequiresOpenMouth = true; closed = angry; break;
            case Face.Expression.BlindRage:
                closed = angry; moodRequiresOpenMouth = true; break;
            default:
                break;
        }

        // Patients without personality always show the open-mouth half, whatever the expression.
        if (!hasPersonality)
        {
            moodRequiresOpenMouth = true;
        }

        UpdateCurrentFrame();
    }

    public void SetClosedMouthSprite(Sprite sprite)
    {
        closed = sprite;
        UpdateCurrentFrame();
    }

    public void UpdateCurrentFrame()
    {
        // Example: with 4 frames, progress 1 and an open-mouth mood give (1 + 2) % 4 = 3. Progress
        // 0 with no open mood shows frame 0, the closed sprite.
        var frameToShow = (animationProgress + (moodRequiresOpenMouth ? speachAnimation.Count / 2 : 0)) % speachAnimation.Count;
        image.sprite = speachAnimation[frameToShow];
    }

    /// <summary>
    /// Returns the monitor's yield instruction so a coroutine can wait for the line to finish.
    /// lifetime and onSkippedMessage are passed straight through.
    /// </summary>
    public YieldInstruction Speak(TextMonitor monitor, string whatToSay, Priority priority, float lifetime = 1000, System.Action<string> onSkippedMessage = null)
    {
        return monitor.WriteOutOneLetterAtATime(whatToSay, priority, lifetime, MaybeMoveMouth, PauseSpeak, ResumeSpeak, OnDoneSpeaking, onSkippedMessage);
    }

    private void MaybeMoveMouth(int numberOfLettersWritten)
    {
        // Allows at most one mouth step per animationSpeed seconds, however fast letters are
        // written; at 0.145 that is about seven steps a second.
        if (Time.time - timeOfLastMouthMovement > animationSpeed)
        {
            timeOfLastMouthMovement = Time.time;

            if (!image)
            {
                image = GetComponent<Image>();
            }

            AdvanceAnimation();

            // Volume is raised only on open steps and is not lowered on closed ones here; only
            // PauseSpeak silences it.
            if (speechRequiresOpenMouth)
            {
                source.volume = 1 * voice.GetCombinedVolume(1);
            }
        }
    }

    public void AdvanceAnimation()
    {
        animationProgress++;
        // Wrapping keeps the progress a valid index into the list.
        animationProgress %= speachAnimation.Count;
        speechRequiresOpenMouth = !speechRequiresOpenMouth;
        UpdateCurrentFrame();
    }

    public void ResetAnimation()
    {
        animationProgress = 0;
        UpdateCurrentFrame();
    }

    /// <summary>
    /// Returns to the closed frame and mutes the voice. Clearing the flag makes the next
    /// AdvanceAnimation an open, audible step.
    /// </summary>
    private void PauseSpeak()
    {
        animationProgress = 0;
        source.volume = 0;
        timeOfLastMouthMovement = Time.time;
        speechRequiresOpenMouth = false;
        UpdateCurrentFrame();
    }

    /// <summary>
    /// Restores the voice volume without moving the frame. Resetting the timer delays the next
    /// mouth step by animationSpeed.
    /// </summary>
    private void ResumeSpeak()
    {
        source.volume = 1 * voice.GetCombinedVolume(1f);
        timeOfLastMouthMovement = Time.time;
        UpdateCurrentFrame();
    }

    /// <summary>
    /// Finishing ends the same way as a pause, with the closed frame and a silent voice.
    /// </summary>
    private void OnDoneSpeaking()
    {
        timeOfLastMouthMovement = Time.time;
        PauseSpeak();
    }
}
