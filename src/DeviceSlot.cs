/*
 * Animates a device slot on hover during treatment: two rings empty, then dots and a bar appear,
 * and on hover end the same steps run backwards. Each hover event stops the running animation and
 * starts the other from the current fill, so a quick back-and-forth picks up where it stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DeviceSlot : MonoBehaviour
{
    public Image ringL;
    public Image ringR;
    public Image dots;
    public Image bar;

    public AudioInfo smallMechanicalAudio;
    public AudioInfo ringAudio;
    
    private void OnEnable()
    {
        Reset();
    }

    public void Reset()
    {
        // Resting state: full rings, with dots and bar hidden.
        ringL.fillAmount = ringR.fillAmount = 1;
        dots.enabled = bar.enabled = false;
    }

    private void Update()
    {

    }


    IEnumerator FoldOut()
    {
        float currentRingFillAmount = ringL.fillAmount;
        if (currentRingFillAmount != 0)
        {
            ringAudio.Play(1, 1);
            // Duration scales with the fill left, so half-full rings empty in 0.15 s.
            yield return this.Tween(p =>
            {
            ringL.fillAmount = ringR.fillAmount = Mathf.Lerp(currentRingFillAmount, 0, p);
            }, 0.3f * currentRingFillAmount);
        }

        if (!dots.enabled)
        {
            dots.enabled = true;
            smallMechanicalAudio.Play(1, 1);
            yield return new WaitForSeconds(0.15f);
        }

        if (!bar.enabled)
        {
            bar.enabled = true;
            smallMechanicalAudio.Play(1, 1);
        }
    }

    IEnumerator FoldIn()
    {
        if (bar.enabled)
        {
            bar.enabled = false;
            smallMechanicalAudio.Play(1, 1);
            yield return new WaitForSeconds(0.15f);
        }

        float currentRingFillAmount = ringL.fillAmount;
        if (currentRingFillAmount != 1)
        {
            // The ring sound plays only when more than two thirds of the ring is missing.
            if (currentRingFillAmount < 0.33f)
            {
                ringAudio.Play(1, 0.6f);
            }
            // Refill time scales with the missing part, so a fill of 0.5 takes 0.25 s.
            yield return this.Tween(p =>
            {
            ringL.fillAmount = ringR.fillAmount = Mathf.Lerp(currentRingFillAmount, 1, p);
            }, 0.5f * (1 - currentRingFillAmount));
        }

        if (dots.enabled)
        {
            dots.enabled = false;
            smallMechanicalAudio.Play(1, 1);
        }
    }

    public void OnHoverStart()
    {
        // Ignored outside treatment. StopAllCoroutines cancels an unfinished fold in either
        // direction.
        if (!DeviceSelector.isInTreatment) return;
        StopAllCoroutines();
        StartCoroutine(FoldOut());
        GetComponent<UIButton>().overrideMaterial = MainUIHandler.Instance.highlightedMaterial;
    }

    public void OnHoverEnd()
    {
        if (!DeviceSelector.isInTreatment) return;
        StopAllCoroutines();
        StartCoroutine(FoldIn());
        GetComponent<UIButton>().overrideMaterial = null;
    }
}
