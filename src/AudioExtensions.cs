/*
 * Extension that plays an AudioClip through the AudioHandler singleton with the given volume and
 * pitch.
 */
using UnityEngine;

public static class AudioExtensions
{
    public static void PlayByAudioHandler(this AudioClip audio, float volume = 1, float pitch = 1)
    {
        AudioHandler.Instance.PlayAudio(audio, null, volume, pitch);
    }
}
