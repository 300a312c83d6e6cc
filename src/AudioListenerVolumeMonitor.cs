/*
 * Each frame, stores in volume the sum of the root-mean-square levels of listener output channels
 * 0 and 1.
 */
using UnityEngine;

public class AudioListenerVolumeMonitor : MonoBehaviour
{
    [HideInInspector]
    public float volume;
   
    /// <summary>
    /// Buffer length, read once in Start; Unity expects a power of two here.
    /// </summary>
    public int qSamples = 2048;

    private float[] samples;


    void Start()
    {
        samples = new float[qSamples];
    }

    void Update()
    {
        volume = GetRMS(0) + GetRMS(1);
    }

    float GetRMS(int channel)
    {
        AudioListener.GetOutputData(samples, channel);
        float sum = 0;
        foreach (var s in samples)
        {
            sum += s * s;
        }
        return Mathf.Sqrt(sum / qSamples);
    }
}
