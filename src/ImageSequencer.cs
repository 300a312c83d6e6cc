/*
 * Steps through images in order inside a coroutine the caller can yield on: for each image it
 * calls onStep, waits stepTime, then calls postStep. The default overload shows one image at a
 * time, so n images take n times stepTime; the nose tubes use 0.08 s per image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageSequencer : MonoBehaviour {
    public Image[] images;

    public Coroutine RunSequence(float stepTime, Action<Image> onStep, Action<Image> postStep) {
        return StartCoroutine(DoRunSequence(stepTime, onStep, postStep));
    }

    public Coroutine RunSequence(float stepTime = 0.1f) {
        return RunSequence(stepTime, (i) => { i.enabled = true; }, (i) => { i.enabled = false; });
    }

    IEnumerator DoRunSequence(float stepTime, Action<Image> onStep, Action<Image> postStep) {
        foreach (var image in images) {
            onStep(image);
            yield return new WaitForSeconds(stepTime);
            postStep(image);
        }
    }
}
