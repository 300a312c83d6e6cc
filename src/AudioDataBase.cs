/*
 * Base audio asset that pairs a clip source with a volume and an optional random pitch range.
 * GetCombinedPitch draws a pitch from the range when one is set and scales it by the caller's
 * multiplier. With no range, the result is simply the multiplier.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class AudioDataBase : ScriptableObject
{
    [Range(0, 1)]
    public float volume = 1;

    public OptionalRange pitchRange;

    public abstract AudioClip GetAudio();

    public static implicit operator AudioClip(AudioDataBase data) => data.GetAudio();

    public float GetCombinedPitch(float pitchMultiplier = 1)
    {
        float pitch = 1;
        if (pitchRange)
        {
            pitch = pitchRange.value.GetRandomValueInRange();
        }
        return pitch * pitchMultiplier;
    }
}
