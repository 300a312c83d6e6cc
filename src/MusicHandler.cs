/*
 * Single looping music player with crossfade-style track changes. Awake adds a silent looping
 * AudioSource routed to the music mixer. PlayTrack works out the pitch and starts a coroutine that
 * fades the current volume out over about 0.5 s, switches the clip and fades up to the track's
 * volume. PlayTrack also records the current track and, unless told the track is temporary, the
 * fallback track that FallBack returns to. Only one change coroutine runs at a time; a new request
 * stops the old one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class MusicHandler : MonoBehaviour
{
    public static MusicHandler Instance;

    public AudioData theme;
    public AudioData intro;
    public AudioData startScreen;
    public AudioData menu;

    public AudioData mindScan;
    public AudioData treatment;
    public AudioData endDay;
    public AudioData dream;

    public AudioDataBase CurrentTrack { get; private set; }
    public AudioDataBase FallbackTrack { get; private set; }

    public AudioMixerGroup mixer;
    public AudioSource source;

    Coroutine currentTrackChange;

    private void Awake()
    {
        Instance = this;
        source = gameObject.AddComponent<AudioSource>();
        source.loop = true;
        source.outputAudioMixerGroup = mixer;
        source.volume = 0;
        // Starting at volume 0 lets the first fade-in begin from silence.
        source.Play();
    }

    public void PlayTrack(AudioDataBase track = null, bool fadeOut = true, bool fadeIn = true, float pitch = 1, bool isTemp = false)
    {
        float totalPitch = track == null ? pitch : track.GetCombinedPitch(pitch);
        // A change already in progress is always replaced, even by the same track, because the
        // source may be mid-fade.
        if (currentTrackChange != null)
        {
            StopCoroutine(currentTrackChange);
            currentTrackChange = StartCoroutine(DoChangeTrack(track, fadeOut, fadeIn, totalPitch));
        }
        else if(track == null || source.clip != track.GetAudio() || source.pitch != totalPitch)
        {
            currentTrackChange = StartCoroutine(DoChangeTrack(track, fadeOut, fadeIn, totalPitch));
        }

        CurrentTrack = track;
        // Temporary tracks change CurrentTrack but leave FallbackTrack on the last permanent one.
        if (!isTemp)
        {
            FallbackTrack = track;
        }
    }

    public void FallBack()
    {
        PlayTrack(FallbackTrack);
    }

    IEnumerator DoChangeTrack(AudioDataBase track, bool fadeOut = true, bool fadeIn = true, float pitch = 1)
    {
        float fadeTime = 0.5f;
        // The rate is derived from the starting volume so the fade takes about 0.5 s whatever the
        // level; volume 0.8 drops by 1.6 per second.
        float deltaVolume = source.volume / fadeTime;
        if (fadeOut)
        {
            while(source.volume > 0)
            {
                source.volume -= deltaVolume * Time.deltaTime;
                yield return null;
            }
        }

        if (track)
        {
            // Uses AudioDataBase's implicit conversion to fetch the clip.
            source.clip = track;
            source.pitch = pitch;
            source.Play();
            deltaVolume = track.volume / fadeTime;
            if(fadeIn)
            {
                while (source.volume < track.volume)
                {
                    source.volume += deltaVolume * Time.deltaTime;
                    yield return null;
                }
            }
            // Snaps to the exact target, since frame steps overshoot it, and sets it outright when
            // fadeIn is false.
            source.volume = track.volume;
        }
        else
        {
            // A null track stops playing any clip but keeps the source itself running.
            source.clip = null;
        }

        // Cleared so PlayTrack compares clips again instead of restarting a finished change.
        currentTrackChange = null;
    }

    public int GetMixerVolume()
    {
       float volume = 0;
       mixer.audioMixer.GetFloat("MusicVolume", out volume);
       // Reads the exposed "MusicVolume" mixer value and truncates toward zero, so -10.7 becomes
       // -10.
       return (int)(volume);
    }
}
