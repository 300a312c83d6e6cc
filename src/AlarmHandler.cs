/*
 * Makes an alarm blink: while it is on, a coroutine swaps the display's material between none and
 * the alarm material every frequency seconds. Each LateUpdate shows the lamp only while that
 * material is applied and the top-right TV background is the corridor sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AlarmHandler : MonoBehaviour
{
    public float frequency = 1.2f;
    public MaskableGraphic display;
    public Material material;
    public Sprite corridor;
    public GameObject lamp;

    bool isOn;
    Coroutine blinkRoutine;

    void OnEnable()
    {
    }

    void LateUpdate()
    {
        if (isOn) {
            lamp.SetActive(display.material == material && MainUIHandler.Instance.topRightTV.locationBackground.sprite == corridor);
        }
    }

    public void SetAlarm(bool on)
    {
        // Calls with the current state return early, so an ongoing blink cycle is not restarted.
        if(isOn == on)
        {
            return;
        }

        Debug.Log("Setting Alarm: " + on);

        isOn = on;
        // Both switching on and off first return to the unlit state: no blink loop, no material,
        // lamp hidden.
        StopAllCoroutines();
        display.material = null;
        lamp.SetActive(false);
        if(on)
        {
            blinkRoutine = StartCoroutine(KeepBlinking());
        }
    }

    IEnumerator KeepBlinking()
    {
        var wait = new WaitForSeconds(frequency);
        while (true) {
            yield return wait;
            Debug.Log("SWAP");
            display.material = display.material == material ? null : material;
        }
    }
}
