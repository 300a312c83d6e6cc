/*
 * Central player for one-shot sound effects. It holds the named effects used across the game as
 * AudioInfo fields, and Awake routes a pool of default sources through the effects mixer.
 * PlayAudio drops a clip whose name was already started less than 0.05 seconds earlier. Otherwise
 * it picks a source, by default rotating through the pool, restarts that source with the new clip,
 * volume and pitch. The static Instance is set in Awake, so calls through it must wait until this
 * component has woken.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class AudioHandler : MonoBehaviour
{
    public static AudioHandler Instance;

    public AudioMixerGroup soundFXMixer;
    public AudioMixerGroup masterMixer;
    private int soundsPlayed = 0;
    /// <summary>
    /// Maps each clip name to the Time.time it last started; because the key is the name, different
    /// clips that share a name also block each other.
    /// </summary>
    private Dictionary<string, float> audiosPlayed;
    public List<AudioSource> defaultAudioSource;

    [Header("Resources")]
    public AudioInfo kapokGain;
    public AudioInfo kapokLoss;
    public AudioInfo timeGain;
    public AudioInfo timeLoss;
    public AudioInfo scienceGain;
    public AudioInfo scienceLoss;
    public AudioInfo timeIsUp;
    public AudioInfo sleep;
    public AudioInfo travel;

    [Header("Book")]
    public AudioInfo bookOpen;
    public AudioInfo bookClose;
    public AudioInfo pageTurn;
    public AudioInfo bookWriting;
    public AudioInfo stamp1;
    public AudioInfo stamp2;
    public AudioInfo stamp3;

    [Header("Shutters")]
    public AudioInfo openShutter;
    public AudioInfo closeShutter;

    [Header("Treatment")]
    public AudioInfo warning;
    public AudioInfo mistake;
    public AudioInfo completed;
    public AudioInfo personalityPointLost;
    public AudioInfo personalityDestroyed;
    public AudioInfo symptomPointMoveSound;
    public AudioInfo symptomPointDestroyingSound;
    public AudioInfo symptomPointDestroyed;
    public AudioInfo destress;
    public AudioInfo gainPersonality;
    public AudioInfo lockBar;
    public AudioInfo explosion;

    [Header("MindScan")]
    public AudioInfo mindscanCorrectSound;
    public AudioInfo mindscanWrongSound;
    public AudioInfo mindscanWordAppearSound;

    [Header("Examination")]
    public AudioInfo levelUp;

    [Header("Research")]
    public AudioInfo purchasse;

    [Header("Eye")]
    public AudioInfo eye;

    private void Awake()
    {
        // Created here rather than in the field initializer, so it exists before any PlayAudio
        // call that follows Awake.
        audiosPlayed = new Dictionary<string, float>();
        foreach (var source in defaultAudioSource)
        {
            source.outputAudioMixerGroup = soundFXMixer;
        }
        // The static handle points at whichever AudioHandler woke last.
        Instance = this;
    }

    public void PlayAudio(AudioClip audio, AudioSource source = null, float volume = 1, float pitch = 1)
    {
        // Making sure the same audio isn't playing twice in the same frame
        if (audiosPlayed.ContainsKey(audio.name) && Time.time - audiosPlayed[audio.name] < 0.05f)
        {
            return;
        }
        // Example: a clip started at 10.00 s and requested again at 10.03 s is skipped, because
        // the gap of 0.03 s is below 0.05; a request at 10.06 s plays and stores 10.06.
        audiosPlayed[audio.name] = Time.time;

        if (source == null)
        {
            // Round robin over the pool; with 3 sources, successive plays use 0, 1, 2, 0. The
            // counter only advances for plays that pass the duplicate check.
            source = defaultAudioSource[soundsPlayed % defaultAudioSource.Count];
        }

        source.volume = volume;
        source.pitch = pitch;
        // Stopping before swapping the clip makes a reused source cut off its previous sound and
        // start the new one from the beginning.
        source.Stop();
        source.clip = audio;
        source.Play();

        soundsPlayed++;
    }

    public void SetGlobalPitchLow()
    {
        SetGlobalPitch(0.9f);
    }

    public void SetGlobalPitchNormal()
    {
        SetGlobalPitch(1.0f);
    }

    public void SetGlobalPitch(float value)
    {
        // Writes the exposed "Pitch" parameter on the mixer behind the static Instance's effects
        // group, not this object's own field, so all effect sources on that mixer shift together.
        Instance.soundFXMixer.audioMixer.SetFloat("Pitch", value);
    }
}
