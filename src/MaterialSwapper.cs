/*
 * Blinks a UI graphic by toggling its material between the assigned one and null every frequency
 * seconds, from each OnEnable until the GameObject is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaterialSwapper : MonoBehaviour {
    public float frequency = 1.2f;
    private MaskableGraphic display;
    public Material material;

    private void OnEnable() {
        display = GetComponent<MaskableGraphic>();
        StartCoroutine(KeepBlinking());
    }

    IEnumerator KeepBlinking() {
        // frequency is read once here, so a change takes effect only after the next enable.
        var wait = new WaitForSeconds(frequency);
        while (true) {
            yield return wait;
            Debug.Log("SWAP");
            display.material = (display.material == material)? null : material;
        }
    }
}
