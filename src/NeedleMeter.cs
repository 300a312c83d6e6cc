/*
 * Animates a needle toward a target value, mapping minValue..maxValue onto minAngle..maxAngle. An
 * offset lets readings pause and later resume where they stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class NeedleMeter : MonoBehaviour {
    public bool active = true;
    public float minValue = 0;
    public float maxValue = 1;
    public float minAngle = 90f;
    public float maxAngle = -90f;
    public bool roundToInt;
    public GameObject indicatorNeedle;        
    public float targetValue { get; private set; }
    private float storedValue;

    float timeOfLastChange;
    public float currentValue { get; private set; }

    private void OnEnable() {
        currentValue = targetValue;
    }

    //0 to 1
    public float Progress() {
        return (currentValue - minValue) / (maxValue - minValue);
    }

    // Update is called once per frame
    void Update() {
        // Covers 5% of the remaining gap each frame; with the defaults, a value of 0.5 points the
        // needle at 0 degrees.
        currentValue = Mathf.Lerp(currentValue, targetValue, .05f);
        // Mathf.Lerp clamps its factor, so out-of-range values stop the needle at its end angles.
        var angle = Mathf.Lerp(minAngle, maxAngle, Progress());
        indicatorNeedle.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle % 360.0f);
    }

    public void SetValue(float value, bool instant = false) {
        if (roundToInt) {
            value = Mathf.RoundToInt(value);
        }
        // storedValue offsets every value, which is how Deactivate and Activate carry a reading
        // across a pause.
        targetValue = value + storedValue;

        if (instant) {
            currentValue = targetValue;
        }
    }

    public void Activate(float valueToIgnore) {
        if(active) {
            return;
        }
        active = true;
        if (roundToInt) {
            valueToIgnore = Mathf.RoundToInt(valueToIgnore);
        }
        Debug.Log("valueToIgnore: " + valueToIgnore);
        // Example: Deactivate at target 3 stores 3, Activate(5) makes it -2, and a later
        // SetValue(5) shows 3 again.
        storedValue -= valueToIgnore;
    }

    public void Deactivate() {
        if (!active) {
            return;
        }
        active = false;
        storedValue = targetValue;
        Debug.Log("storedValue: " + storedValue);
    }

    /// <summary>
    /// Clears the offset and target but not currentValue, so the needle eases back toward 0.
    /// </summary>
    public void Reset() {
        storedValue = 0;
        targetValue = 0;
    }
}
