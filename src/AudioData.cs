/*
 * Audio asset that always supplies one fixed clip when asked.
 */
using UnityEngine;

[CreateAssetMenu]
public class AudioData : AudioDataBase
{
    public AudioClip audio;

    public override AudioClip GetAudio()
    {
        return audio;
    }
}
