/*
 * Handles the volume settings screen. Two sliders map whole steps to decibel values on audio
 * mixers, and the values are saved when the screen is disabled. While it is enabled, a coroutine
 * drives a peak meter from a volume monitor, and Update shows a second image depending on the
 * music slider and how recently the sound slider changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class SettingsScreen : MonoBehaviour
{
    public Slider audioSlider;
    public Slider musicSlider;
    public AudioInfo testAudio;

    public AudioListenerVolumeMonitor volumeMonitor;
    public Image peakMeter;
    public Image magicEye;

    float timeOfLastAudioSliderChange;
    public List<Color> peakColors; // start to end colors

    void OnEnable()
    {
        StartCoroutine(DoVisualEffects());
    }
    void OnDisable()
    {
        PersistentDataManager.GetMasterSave().audioVolumeSlider = (int)audioSlider.value;
        PersistentDataManager.GetMasterSave().musicVolumeSlider = (int)musicSlider.value;

        PersistentDataManager.SaveMaster();
    }
    void Update()
    {
        if (musicSlider.value == 0)
        {
            // With music at zero, the image shows only within 0.05 s of a sound-slider change;
            // otherwise that logic is inverted.
            magicEye.enabled = (Time.time - timeOfLastAudioSliderChange) < 0.05f;
        }
        else
        {
            magicEye.enabled = (Time.time - timeOfLastAudioSliderChange) > 0.05f;
        }
    }

    // Peak meter & magic eye
    IEnumerator DoVisualEffects()
    {
        var wait = new WaitForSeconds(0.1f);
        while (true)
        {
            // E.g. a monitored volume of 0.05 gives fill 0.5, and the colour index becomes
            // (int)(0.5 * 3 + 0.75) = 2; the clamp limits indices to 0–3, so peakColors needs at
            // least four entries.
            var fill = volumeMonitor.volume * 10f;
            peakMeter.fillAmount = fill;
            peakMeter.color = peakColors[Mathf.Clamp((int)(fill * 3f + 0.75f), 0, 3)];
            yield return wait;
        }
    }

    public void SetAudioSlider(int sliderStep)
    {
        audioSlider.value = sliderStep;
    }
    public void OnAudioSliderChanged()
    {
        var vol = SliderStepToVolume((int)audioSlider.value);
        AudioHandler.Instance.soundFXMixer.audioMixer.SetFloat("AudioVolume", vol);
        // The test sound plays only while the screen is active, so setting the slider while the
        // screen is hidden stays silent.
        if (isActiveAndEnabled)
        {
            testAudio.Play();
        }
        timeOfLastAudioSliderChange = Time.time;
    }
    public void SetMusicSlider(int sliderStep)
    {
        musicSlider.value = sliderStep;
    }
    public void OnMusicSliderChanged()
    {
        var vol = SliderStepToVolume((int)musicSlider.value);
        MusicHandler.Instance.mixer.audioMixer.SetFloat("MusicVolume", vol);
    }

    public static int SliderStepToVolume(int sliderStep)
    {
        // Step 10 gives 0 dB and step 0 gives -80 dB; step 5 gives 0.5^0.2 ≈ 0.87, and 0.87 * 80 -
        // 80 ≈ -10.4, which the cast truncates to -10.
        return (int)(Mathf.Pow(sliderStep / 10.0f, 0.2f) * 80.0f - 80.0f);
    }
}
