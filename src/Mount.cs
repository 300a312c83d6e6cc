/*
 * Animates a device piece onto and off the patient by tweening its local position between its
 * Awake-time position and that position offset by tweenPos, and tracks isMounted. It also drives
 * an effect object directly, for a set duration, or as a random flicker held in flickerRoutine.
 * Mounting, dismounting and disabling each stop running coroutines and clear that handle, so a
 * later flicker can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(RectTransform))]
public class Mount : MonoBehaviour {
    public DeviceData device;
    public GameObject effectObject;
    public AudioInfo effectSound;
    public AudioInfo mountSound;
    public Vector2 tweenPos = new Vector2(0f, 100f);
    public bool isMounted;

    private float dismountDuration = 0.5f;
    public AnimationCurve introAnimation;
    public AnimationCurve outroAnimation;
    public Vector3 correctPosition { get; private set; }

    public Coroutine flickerRoutine;

    protected virtual void Awake() {
        // Captured once, so later moves of the transform do not change where mounting ends.
        correctPosition = transform.localPosition;
    }

    public void OnDisable() {
        gameObject.SetActive(false);
        // Unity stops coroutines on disable, so the handle is cleared to let StartFlicker run
        // again.
        flickerRoutine = null;
    }

    public virtual void MountToPatient(float duration = 0.5f, Action onComplete = null) {
        StopAllCoroutines();
        flickerRoutine = null;
        gameObject.SetActive(true);

        // Patient is not active
        if (!gameObject.activeInHierarchy) {
            // With an inactive hierarchy no tween can run, so the callback and isMounted are
            // scheduled on MainUIHandler after duration. The mount sound is not played in this
            // case.
            MainUIHandler.Instance.Invoke(onComplete, duration);
            MainUIHandler.Instance.Invoke(() => isMounted = true, duration);
            return;
        }
        // The sound is added after the caller's callback, so it plays second when the tween
        // completes.
        onComplete += playMountSound;
        // The piece starts offset by tweenPos and moves to correctPosition.
        this.TweenLocalPosition(correctPosition + (Vector3) tweenPos, correctPosition, duration,
            0, true, introAnimation, TweenExtension.PlaybackMode.Forward, onComplete: onComplete);
        this.Invoke(() => isMounted = true, duration);
    }

    private void playMountSound() {
        if (mountSound != null)
            mountSound.Play(1f, 1f);
    }

    public virtual void DismountFromPatient() {
        StopAllCoroutines();
        flickerRoutine = null;
        if (effectObject) {
            effectObject.SetActive(false);
        }

        // When inactive no outro runs and the object stays where it is, yet isMounted still
        // becomes false.
        if (isActiveAndEnabled) {
            this.TweenLocalPosition(transform.localPosition, correctPosition + (Vector3) tweenPos,
                dismountDuration, 0f, true, outroAnimation, onComplete: () => { gameObject.SetActive(false); });
        }

        isMounted = false;
    }

    public void SetEffectActive(bool active) {
        // The effect sound plays only when the state actually changes.
        if (effectObject.activeInHierarchy != active)
            effectSound?.Play();
        effectObject.SetActive(active);
    }

    public void ShowEffectForDuration(float duration) {
        StartCoroutine(DoShowEffectFlow(duration));
    }

    public IEnumerator DoShowEffectFlow(float duration) {
        SetEffectActive(true);
        yield return new WaitForSeconds(duration);
        SetEffectActive(false);
    }

    public void StartFlicker(float minFlickerTime, float changeChangce) {
        // Only one flicker runs at a time. Further calls are ignored until StopFlicker, or until a
        // mount, dismount or disable stops it.
        if (flickerRoutine == null) {
            flickerRoutine = StartCoroutine(DoFlicker(minFlickerTime, changeChangce));
        }
    }

    public void StopFlicker() {
        if (flickerRoutine != null) {
            StopCoroutine(flickerRoutine);
            flickerRoutine = null;
            SetEffectActive(false);
        }
    }

    private IEnumerator DoFlicker(float minFlickerTime, float onChangce) {
        var wait = new WaitForSeconds(minFlickerTime);
        while (true) {
            yield return wait;
            // Each tick the effect is on with probability onChangce; 0.3 turns it on about 30% of
            // ticks.
            SetEffectActive(UnityEngine.Random.value < onChangce);
        }
    }
}
