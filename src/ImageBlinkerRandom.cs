/*
 * Toggles this object's Image after random delays drawn from range, via a coroutine started on
 * each enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageBlinkerRandom : MonoBehaviour
{
    private Image image;

    public Range range;

    private void OnEnable()
    {
        image = GetComponent<Image>();
        StartCoroutine(KeepBlinking());
    }

    private IEnumerator KeepBlinking()
    {
        while (true)
        {
            // A new wait is built per toggle so each delay differs.
            yield return new WaitForSeconds(range.GetRandomValueInRange());
            image.enabled = !image.enabled;
        }
    }
}
