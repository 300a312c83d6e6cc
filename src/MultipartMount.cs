/*
 * Mounts a set of child mounts in shuffled order. Each part starts after a random delay within the
 * first half of the duration and takes half the duration, optionally limited to
 * maxNumberOfPartsToUse parts. Dismounting dismounts each active part and hides this object after
 * one second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultipartMount : Mount
{
    public OptionalInt maxNumberOfPartsToUse;
    public bool randomDelayOnEachPart = true;
    public List<Mount> parts;

    public override void MountToPatient(float duration = 1f, Action onComplete = null) {
        StopAllCoroutines();
        gameObject.SetActive(true);

        parts.ShuffleInPlace();

        for (int i = 0; i < parts.Count; i++) {
            // With a limit set, parts from that index on are skipped. Because the list was just
            // shuffled, which parts mount varies per call.
            if (maxNumberOfPartsToUse && i >= maxNumberOfPartsToUse) {
                break;
            }
            // With duration 1, delays fall between 0 and 0.5 and each part takes 0.5, so every
            // part finishes by 1 second.
            float randomDelay = randomDelayOnEachPart ? UnityEngine.Random.Range(0f,duration*0.5f) : 0f;
            float partDuration = duration*0.5f;
            Mount part = parts[i];
            this.Invoke(() => {
                part.MountToPatient(partDuration);
            }, randomDelay);
        }
        // isMounted is set at once, before any part has finished.
        isMounted = true;
        this.Invoke(onComplete, duration);
    }

    public override void DismountFromPatient() {
        StopAllCoroutines();
        float duration = 1f;
        foreach (Mount part in parts) {
            if (part.isActiveAndEnabled) {
                float randomDelay = UnityEngine.Random.Range(0f,duration*0.5f);
                float partDuration = UnityEngine.Random.Range(duration*0.5f,duration-randomDelay);
                part.DismountFromPatient();
            }
        }
        isMounted = false;
        // Hiding waits one second, longer than each part's 0.5 second outro.
        this.Invoke(() => { gameObject.SetActive(false); }, duration);
    }
}
