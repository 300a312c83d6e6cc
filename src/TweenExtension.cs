/*
 * Coroutine-based tweening and scheduling helpers for MonoBehaviours. The public Tween, Color,
 * Alpha and Position methods wrap their target in a callback that takes a progress value. They
 * then start either Tweening, which adds a delay with pre- and post-delay hooks, an
 * AnimationCurve, reverse playback and a completion hook, or TweeningSimple, which is purely
 * linear. Both drive the callback once per frame from Time.time and end with one exact final call.
 * The other helpers delay or repeat actions, chain enumerators one after another, and watch a
 * measured value for changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class TweenExtension
{
    /// <summary>
    /// Only Tweening reads this. Reversed passes 1 minus the curve value, so a tween plays from its
    /// end state back to its start without swapping from and to.
    /// </summary>
    public enum PlaybackMode
    {
        Forward,
        Reversed,
    }

    /// <summary>
    /// Goes through the linear TweeningSimple, so onProgress receives elapsed/duration directly and
    /// ends at exactly 1.
    /// </summary>
    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<float> onProgress, float duration = 1f) {
        return mono.StartCoroutine(TweeningSimple(onProgress, duration));
    }

    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<float> onProgress, float duration, float delay) {
        return mono.StartCoroutine(TweeningSimple(onProgress, duration, delay));
    }

    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<float> onProgress, float duration = 1f, float delay = 0f, AnimationCurve curve = null,
        PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null, System.Action onPostDelay = null, System.Action onComplete = null) {
        return mono.StartCoroutine(Tweening(onProgress, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    /// <summary>
    /// Maps linear progress into the from..to range: from 10, to 20 at progress 0.25 gives 12.5.
    /// </summary>
    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<float> onProgress, float from, float to, float duration, float delay = 0f) {
        System.Action<float> interpolatedProgress = (progress) =>
        {
            onProgress(Interpolate(from, to, progress));
        };
        return mono.StartCoroutine(TweeningSimple(interpolatedProgress, duration, delay));
    }

    /// <summary>
    /// Goes through Tweening, so the curve shapes progress before it is mapped. A curve value above
    /// 1 carries the result past to.
    /// </summary>
    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<float> onProgress, float from, float to, float duration, float delay,
        AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null) {
        System.Action<float> interpolatedProgress = (progress) =>
        {
            onProgress(Interpolate(from, to, progress));
        };
        return mono.StartCoroutine(Tweening(interpolatedProgress, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    /// <summary>
    /// With pixelPerfect left at its default of true, every reported vector has whole-number
    /// components.
    /// </summary>
    public static YieldInstruction Tween(this MonoBehaviour mono, System.Action<Vector3> onProgress, Vector3 from, Vector3 to, float duration, float delay = 0,
        bool pixelPerfect = true, AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null)
    {
        System.Action<float> interpolatedProgress = (progress) =>
        {
            onProgress(Interpolate(from, to, pixelPerfect, progress));
        };
        return mono.StartCoroutine(Tweening(interpolatedProgress, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    /// <summary>
    /// Color.Lerp clamps progress to 0..1, so a curve that overshoots cannot push the color beyond
    /// from or to.
    /// </summary>
    public static YieldInstruction TweenColor(this Graphic graphic, Color from, Color to, float duration, float delay = 0,
        AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null)
    {
        System.Action<float> interpolatedColor = (progress) =>
        {
            graphic.color = Color.Lerp(from, to, progress);
        };
        return graphic.StartCoroutine(Tweening(interpolatedColor, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }


    public static YieldInstruction TweenAlpha(this Graphic graphic, float from, float to, float duration, float delay = 0,
        AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null)
    {
        System.Action<float> interpolatedColor = (progress) =>
        {
            // Reads r, g and b from the current color on every frame, so only alpha is driven and
            // other changes to those channels survive. Unlike Color.Lerp, Interpolate does not
            // clamp.
            graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, Interpolate(from, to, progress));
        };
        return graphic.StartCoroutine(Tweening(interpolatedColor, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    public static Coroutine TweenLocalPosition(this MonoBehaviour mono, Vector3 from, Vector3 to, float duration, float delay = 0f,
        bool pixelPerfect = true, AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null, bool relativePosition = false)
    {
        // from and to become offsets from the local position at the moment of this call. A start
        // at (5,0,0) with from (0,0,0) and to (0,10,0) gives (5,0,0) and (5,10,0), and later
        // movement does not shift them.
        if (relativePosition) {
            from = from + mono.transform.localPosition;
            to = to + mono.transform.localPosition;
        }

        System.Action<float> interpolatedProgress = (progress) =>
        {
            mono.transform.localPosition = Interpolate(from, to, pixelPerfect, progress);
        };
        return mono.StartCoroutine(Tweening(interpolatedProgress, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    public static YieldInstruction TweenPosition(this MonoBehaviour mono, Vector3 from, Vector3 to, float duration, float delay = 0f,
        bool pixelPerfect = true, AnimationCurve curve = null, PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null,
        System.Action onPostDelay = null, System.Action onComplete = null) {

        System.Action<float> interpolatedProgress = (progress) =>
        {
            // Writes the world position every frame, overriding any other movement of this
            // transform while the tween runs.
            mono.transform.position = Interpolate(from, to, pixelPerfect, progress);
        };
        return mono.StartCoroutine(Tweening(interpolatedProgress, duration, delay, curve, playbackMode, onPreDelay, onPostDelay, onComplete));
    }

    private static Vector3 Interpolate(Vector3 from, Vector3 to, bool pixelPerfect, float progress) {
        // Weighted sum of the endpoints: progress 0 gives from, 1 gives to, and values outside
        // 0..1 extrapolate.
        var interpolation = from * (1 - progress) + to * progress;
        // Rounds each component to an integer: from (0,0,0) to (10,5,0) at progress 0.33 gives
        // (3.3,1.65,0), which becomes (3,2,0).
        if (pixelPerfect)
            interpolation = new Vector3(Mathf.RoundToInt(interpolation.x), Mathf.RoundToInt(interpolation.y), Mathf.RoundToInt(interpolation.z));
        return interpolation;
    }

    private static float Interpolate(float from, float to, float progress) {
        return from * (1 - progress) + to * progress;
    }

    private static IEnumerator Tweening(System.Action<float> onProgress, float duration, float delay, AnimationCurve curve,
        PlaybackMode playbackMode = PlaybackMode.Forward, System.Action onPreDelay = null, System.Action onPostDelay = null, System.Action onComplete = null)
    {
        // Runs in the same frame StartCoroutine is called, because the coroutine executes
        // synchronously up to its first yield.
        if (onPreDelay != null)
            onPreDelay();

        // A delay of 0 or less skips the wait, so onPostDelay also runs in that first frame.
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        if (onPostDelay != null)
            onPostDelay();

        // Without a curve, progress stays linear, since this curve maps 0 to 0 and 1 to 1.
        if (curve == null)
            curve = AnimationCurve.Linear(0, 0, 1, 1);

        // Time.time is scaled time, so a timeScale of 0 stalls the tween.
        float startTime = Time.time;
        // The body runs once per frame. Duration 2 with 0.5 s elapsed gives a normalized time of
        // 0.25, which a linear curve passes on as 0.25, or 0.75 when Reversed. With a duration of
        // 0 or less the loop never runs and only the final call below happens.
        while (Time.time - startTime < duration) {
            float value = curve.Evaluate((Time.time - startTime) / duration);

            if (playbackMode == PlaybackMode.Reversed)
                onProgress(1f - value);
            else
                onProgress(value);

            yield return null;
        }

        // The loop stops once elapsed time reaches duration without reporting that point, so this
        // call makes the end value land exactly, whatever the frame timing.
        if (playbackMode == PlaybackMode.Reversed)
            onProgress(1f - curve.Evaluate(1f));
        else
            onProgress(curve.Evaluate(1f));

        if (onComplete != null)
            onComplete();
    }

    private static IEnumerator TweeningSimple(System.Action<float> onProgress, float duration, float delay = 0f, System.Action onComplete = null)
    {

        // A delay of 0 or less skips the wait.
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        float startTime = Time.time;
        while (Time.time - startTime < duration) {
            float value = (Time.time - startTime) / duration;
            onProgress(value);
            yield return null;
        }

        // Reports exactly 1, which the loop never reaches itself.
        onProgress(1f);

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Returns an enumerator that does nothing until the caller passes it to StartCoroutine. The
    /// action runs once per repetition, with a wait after each call including the last. For
    /// example, 3 repetitions at interval 1 take 3 seconds, or 4 with prewait, and zero or fewer
    /// repetitions call nothing.
    /// </summary>
    public static IEnumerator Repeat(this MonoBehaviour mono, System.Action action, int repetitions, float interval, bool prewait = false) {
        // One WaitForSeconds instance serves every wait.
        var wait = new WaitForSeconds(interval);

        if (prewait)
            yield return wait;

        for (int i = 0; i < repetitions; i++) {
            action();
            yield return wait;
        }
    }

    /// <summary>
    /// With delayOneFrame, the one-frame yield comes before any timed wait.
    /// </summary>
    public static IEnumerator DelayedActionCall(System.Action action, float delay, bool delayOneFrame = false) {
        if (delayOneFrame)
            yield return null;

        // A delay of 0 skips the timed wait, so the action can run in the frame the coroutine
        // starts.
        if (delay != 0)
            yield return new WaitForSeconds(delay);
        action?.Invoke();
    }

    /// <summary>
    /// Always waits, even for a delay of 0, and discards the function's result.
    /// </summary>
    public static IEnumerator DelayedActionCall<T>(System.Func<T> action, float delay) {
        yield return new WaitForSeconds(delay);
        action?.Invoke();
    }

    /// <summary>
    /// For a delay of 0 it returns null, so a caller that yields on the result resumes on the next
    /// frame. Any other delay runs the action from a coroutine.
    /// </summary>
    public static YieldInstruction Invoke(this MonoBehaviour mono, System.Action action, float delay) {
        if (delay == 0f) {
            action?.Invoke();  // make sure this happens immidietly, not next frame
            return null;
        }

        return mono.StartCoroutine(DelayedActionCall(action, delay));
    }

    /// <summary>
    /// Calls the action after a one-frame delay.
    /// </summary>
    public static YieldInstruction InvokeInOneFrame(this MonoBehaviour mono, System.Action action) {
        // Passes delay 0, so only the one-frame yield separates the call from the action.
        return mono.StartCoroutine(DelayedActionCall(action, 0, true));
    }


    /// <summary>
    /// The Func's return value is ignored in both branches.
    /// </summary>
    public static YieldInstruction Invoke<T>(this MonoBehaviour mono, System.Func<T> action, float delay) {
        if (delay == 0f) {
            action?.Invoke();  // make sure this happens immidietly, not next frame
            return null;
        }

        return mono.StartCoroutine(DelayedActionCall(action, delay));
    }

    /// <summary>
    /// Returns an enumerator that the caller must start. After the wait, Unity runs the yielded
    /// inner enumerator as a nested routine, so the outer one finishes only when the inner one
    /// does.
    /// </summary>
    public static IEnumerator AddDelayToEnumerator(this MonoBehaviour mono, IEnumerator enumerator, float delay) {
        yield return new WaitForSeconds(delay);
        yield return enumerator;
    }

    /// <summary>
    /// Each enumerator runs as its own coroutine on mono, and the next starts only after it
    /// finishes, in the collection's enumeration order. The pause also follows the last item and
    /// lengthens the whole sequence. An empty collection only waits out the delay.
    /// </summary>
    private static IEnumerator MakeCoroutineSequence(this MonoBehaviour mono, ICollection<IEnumerator> enumerators, float delay = 0, float pause = 0) {
        if (delay != 0)
            yield return new WaitForSeconds(delay);

        foreach (var enumerator in enumerators) {
            yield return mono.StartCoroutine(enumerator);
            if (pause != 0)
                yield return new WaitForSeconds(pause);
        }
    }

    public static YieldInstruction StartCoroutineSequence(this MonoBehaviour mono, ICollection<IEnumerator> enumerators, float delay = 0, float pause = 0) {
        return mono.StartCoroutine(mono.MakeCoroutineSequence(enumerators, delay, pause));
    }


    /// <summary>
    /// Null slots are skipped, and the rest run strictly one after another, starting with e1.
    /// </summary>
    private static IEnumerator MakeCoroutineSequence(this MonoBehaviour mono, IEnumerator e1, IEnumerator e2, IEnumerator e3 = null, IEnumerator e4 = null, IEnumerator e5 = null) {
        if (e1 != null)
            yield return mono.StartCoroutine(e1);

        if (e2 != null)
            yield return mono.StartCoroutine(e2);

        if (e3 != null)
            yield return mono.StartCoroutine(e3);

        if (e4 != null)
            yield return mono.StartCoroutine(e4);

        if (e5 != null)
            yield return mono.StartCoroutine(e5);
    }

    public static YieldInstruction StartCoroutineSequence(this MonoBehaviour mono,  IEnumerator e1, IEnumerator e2, IEnumerator e3 = null, IEnumerator e4 = null, IEnumerator e5 = null) {
        return mono.StartCoroutine(mono.MakeCoroutineSequence(e1, e2, e3, e4, e5));
    }
    
    /// <summary>
    /// Waits for an instruction that is already running, such as a Coroutine returned by the Tween
    /// methods, then calls OnComplete. The returned Coroutine ends after OnComplete.
    /// </summary>
    public static YieldInstruction StartCoroutine(this MonoBehaviour mono, YieldInstruction instruction, System.Action OnComplete) {
        return mono.StartCoroutine(RunCoroutineAndCallOnComplete(instruction, OnComplete));
    }

    public static IEnumerator RunCoroutineAndCallOnComplete(YieldInstruction instruction, System.Action OnComplete) {
        yield return instruction;
        OnComplete?.Invoke();
    }

    public static YieldInstruction Monitor<T>(this MonoBehaviour mono, System.Func<T> measure, System.Action<T, T> onComplete) {
        return mono.StartCoroutine(DoMonitoring(measure, onComplete));
    }

    /// <summary>
    /// Never ends on its own; it runs until stopped or until its GameObject is deactivated or
    /// destroyed. Each round samples a start value, polls every frame until measure no longer
    /// Equals it, then reports the start value with a fresh sample. The next round then begins from
    /// another sample.
    /// </summary>
    private static IEnumerator DoMonitoring<T>(System.Func<T> measure, System.Action<T, T> onComplete) {
        while (true) {
            T startValue = measure();
            // Equals is called on the start value, so for reference types measure must not return
            // null.
            while (measure().Equals(startValue))
                yield return null;

            onComplete(startValue, measure());
        }
    }

}
