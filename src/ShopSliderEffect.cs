/*
 * Repeatedly fades in a lighting image over the slider as a hint. This runs only when more than
 * one treatment device and fewer than two special devices are unlocked. It stops for good, until
 * the next enable, once the slider has moved more than 0.2 from its value at enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopSliderEffect : MonoBehaviour
{
    public Image lighting;
    public float waitDuration;
    public float moveDuration;

    public AnimationCurve alphaCurve;

    public Slider slider;
    float sliderValueOnEnable;
    void OnEnable()
    {
        sliderValueOnEnable = slider.value;

        int treatmentDevices = GameDataManager.Instance.DeviceInfo.Count(device => device.unlocked && device.data.type == DeviceData.DeviceType.Treatment);
        int specialDevices = GameDataManager.Instance.DeviceInfo.Count(device => device.unlocked && device.data.type == DeviceData.DeviceType.Special);

        if (treatmentDevices > 1 && specialDevices < 2)
        {
            StartCoroutine(RunLightingEffect());
        }
    }

    IEnumerator RunLightingEffect()
    {
        while (true)
        {
            lighting.SetAlpha(0.0f);
            // Each cycle resets alpha to zero, waits half of waitDuration, fades in over
            // moveDuration, then waits the other half.
            yield return new WaitForSeconds(waitDuration / 2.0f);

            // The slider is checked only at this point in each cycle, so a move is noticed up to
            // half a waitDuration late.
            if (Mathf.Abs(sliderValueOnEnable - slider.value) > 0.2f)
            {
                yield break;
            }

            lighting.TweenAlpha(0.0f, 1.0f, moveDuration, 0.0f, alphaCurve);
            yield return new WaitForSeconds(waitDuration / 2.0f);
        }
    }
}
