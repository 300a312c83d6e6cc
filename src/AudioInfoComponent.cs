using UnityEngine;


[System.Serializable]
public class AudioInfoComponent : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector; it plays at its own volume and default pitch.
    /// </summary>
    public AudioInfo info;

    // Auto fill function to pass on to button events
    public void PlayByAudioHandler()
    {
        info.Play();
    }
}
