/*
 * Flickers an image at random intervals while enabled, with a welding sound that can be heard only
 * while the image is lit. The coroutine toggles the image and Update sets the volume to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BorisTheRepairMan : MonoBehaviour
{
    public AudioSource weldingSound;

    public Image lights;

    private void OnEnable()
    {
        lights.enabled = false;
        // The sound starts muted, and Update raises it to 0.05 on the first frame the lights are
        // on.
        weldingSound.Play();
        weldingSound.volume = 0;
        StartCoroutine(DoBlinkLights());
    }

    private void OnDisable()
    {
        weldingSound.Stop();
    }

    private void Update()
    {
        weldingSound.volume = lights.enabled ? 0.05f : 0;
    }

    IEnumerator DoBlinkLights()
    {
        while (true)
        {
            var doDoubleBlink = MathUtils.Chance(0.3f);
            // A double blink toggles twice, which leaves the state unchanged before the regular
            // toggle below.
            if (doDoubleBlink)
            {
                lights.enabled = !lights.enabled;
                yield return new WaitForSeconds(0.1f);
                lights.enabled = !lights.enabled;
                yield return new WaitForSeconds(0.1f);
            }
            lights.enabled = !lights.enabled;
            yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));

            if (MathUtils.Chance(0.3f))
            {
                lights.enabled = false;
                // Random.Range with int arguments excludes the upper bound, so this dark pause
                // lasts 1 or 2 whole seconds.
                yield return new WaitForSeconds(Random.Range(1, 3));
            }
        }
    }
}
