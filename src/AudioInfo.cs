/*
 * Serializable handle that pairs an audio asset with a per-use volume multiplier. Play looks up
 * the clip and returns silently when there is no asset or no clip. It then combines this
 * multiplier, the caller's multiplier and the asset's volume, picks a pitch from the asset's
 * optional range, and hands the clip to PlayByAudioHandler. The implicit conversion lets an
 * AudioInfo be passed wherever an AudioClip is expected.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class AudioInfo
{
    [SerializeField] private AudioDataBase data = default;
    [SerializeField] private float volumeMultiplier = 1;

    public static implicit operator AudioClip(AudioInfo info) => info.GetAudio();

    public void Play(float volumeMultiplier = 1, float pitchMultiplier = 1)
    {
        // This guard is what lets GetCombinedPitch below read data without its own null check.
        if (data == null || data.GetAudio() == null)
        {
            return;
        }

        float volume = GetCombinedVolume(volumeMultiplier);
        float pitch = GetCombinedPitch(pitchMultiplier);

        data.GetAudio().PlayByAudioHandler(volume, pitch);
    }

    public float GetCombinedVolume(float volumeMultiplier = 1)
    {
        if (this == null)
        {
            return volumeMultiplier;
        }
        if (data == null)
        {
            return this.volumeMultiplier * volumeMultiplier;
        }
        // Example: multiplier 0.5 here, caller 2 and asset volume 0.8 give 0.5 × 2 × 0.8 = 0.8.
        return this.volumeMultiplier * volumeMultiplier * data.volume;
    }

    public float GetCombinedPitch(float pitchMultiplier = 1)
    {
        float pitch = 1;
        // Reads data directly, so callers other than Play must make sure an asset is assigned.
        if (data.pitchRange)
        {
            pitch = data.pitchRange.value.GetRandomValueInRange();
        }
        return pitch * pitchMultiplier;
    }

    public AudioDataBase GetData()
    {
        return data;
    }

    public AudioClip GetAudio()
    {
        if (data == null)
        {
            return null;
        }
        return data.GetAudio();
    }
}
