/*
 * Toggles this object's Image at a fixed interval via a coroutine started on each enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageBlinker : MonoBehaviour
{
    private Image image;
    public float frequency = 0.2f;

    private void OnEnable()
    {
        image = GetComponent<Image>();
        StartCoroutine(KeepBlinking());
    }

    private IEnumerator KeepBlinking()
    {
        // One wait object is reused, so frequency changes apply only after re-enabling.
        WaitForSeconds wait = new WaitForSeconds(frequency);

        while(true)
        {
            yield return wait;
            image.enabled = !image.enabled;
        }
    }
}
