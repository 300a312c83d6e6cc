/*
 * Audio asset that supplies a clip from a list through RandomElementOrNull each time it is asked.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class AudioDataList : AudioDataBase
{
    public List<AudioClip> audio;

    public override AudioClip GetAudio()
    {
        return audio.RandomElementOrNull();
    }
}
