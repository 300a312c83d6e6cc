// Stand-in for UnityEngine's sound components and UnityEngine.Audio (no engine on this machine; state only).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class AudioListener : Behaviour
    {
        public static void GetOutputData(float[] samples, int channel)
        {
            // Always yields silence; Unity fills the array with the listener's current output.
            Array.Clear(samples, 0, samples.Length);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name succeeds; Unity returns false for a name that isn't an exposed parameter.
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        private AudioMixer mixer;

        public AudioMixer audioMixer
        {
            get
            {
                if (mixer == null) mixer = new AudioMixer { name = name };
                return mixer;
            }
        }
    }
}
