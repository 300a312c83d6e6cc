/*
 * Progress bar with a trailing shadow. The fill always matches value, while each frame the shadow
 * eases toward it and the optional percentage text follows the shadow. Set converts a current and
 * max pair into a clamped fraction, and UpdateInstant skips the easing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIProgressBar : MonoBehaviour
{
    [Header("UI")]
    public Image fill;
    public Image shadow;
    public Text percentageText;


    [Header("Stats")]
    public float barEffectSpeed;
    [Range(0, 1)]
    public float value;


    private void Update()
    {
        fill.fillAmount = value;
        // The step grows with the gap between shadow and fill, so large jumps catch up faster; at
        // a gap of 0.5 the speed is 1.5 times the base.
        shadow.fillAmount = Mathf.Lerp(shadow.fillAmount, fill.fillAmount, Time.deltaTime * barEffectSpeed * (1 + Mathf.Abs(shadow.fillAmount - fill.fillAmount)));

        if (percentageText)
        {
            percentageText.text = (Mathf.RoundToInt(shadow.fillAmount * 100)) + " %";
        }
    }

    public void Set(float current, float max)
    {
        // Example: Set(30, 60) gives 0.5; values outside 0 to 1 are clamped.
        value = current / max;
        value = Mathf.Clamp01(value);
        fill.fillAmount = value;
    }

    public void UpdateInstant()
    {
        fill.fillAmount = shadow.fillAmount = value;
    }

    public void LosePercentageOfMax(int percentageToLose)
    {
        // Subtracts whole percentage points; at 0.6, losing 25 gives Set(35, 100) = 0.35.
        Set(this.value * 100 - percentageToLose, 100);
    }
}
