/*
 * Draws a health bar whose fill eases toward a clamped value. A translucent shadow marks where the
 * fill stood before a large change and fades once the fill arrives. Changes of more than 0.1 from
 * the last recorded value trigger the shadow; smaller ones add up until they cross that.
 */
using UnityEngine;
using UnityEngine.UI;

public class OldHealthBar : MonoBehaviour {
    [Header("UI")]
    public Image fill;
    public Image shadow;

    [Header("Stats")]
    [SerializeField, Range(0, 1)]
    private float value = 0;
    [Range(0, 10)]
    public float barEffectSpeed = 0;
    private float prevValue = 0;

    private Color healthColor;
    private Color shadowColor;
    private Color transparent;

    void Awake() {
        this.healthColor = fill.color;
        // The shadow and fade colours reuse the fill's colour at alpha 0.65 and 0.
        this.shadowColor = new Color(this.healthColor.r, this.healthColor.g, this.healthColor.b, 0.65f);
        this.transparent = new Color(this.healthColor.r, this.healthColor.g, this.healthColor.b, 0f);
    }

    void Update() {
        this.MonotorForBigChanges();

        // The rate grows with the gap and with barEffectSpeed; at a speed of 0 the fill moves only
        // through the 0.01 snap or UpdateVisualsInstant.
        this.fill.fillAmount = Mathf.Lerp(this.fill.fillAmount, this.value, Time.deltaTime * this.barEffectSpeed * (1f + Mathf.Abs(this.fill.fillAmount - this.value)));

        if (Mathf.Abs(this.fill.fillAmount - this.value) <= 0.01f) {
            this.fill.fillAmount = this.value;
        }

        if (this.fill.fillAmount == this.value) {
            this.shadow.color = Color.Lerp(this.shadow.color, this.transparent, Time.deltaTime * this.barEffectSpeed * 2f);
        }
    }

    public void SetValue(float value, bool forceBigChangeEffect = false) {
        this.value = Mathf.Clamp01(value);
        if (forceBigChangeEffect) {
            this.ActivateBigChangeEffect();
        }
    }

    public void ChangeValue(float change, bool forceBigChangeEffect = false) {
        this.SetValue(this.value + change, forceBigChangeEffect);
    }

    public void UpdateVisualsInstant() {
        this.fill.fillAmount = this.value;
        this.shadow.color = this.transparent;
    }

    private void MonotorForBigChanges() {
        // Example: a value going from 0.8 to 0.5 differs by 0.3, so the shadow is set at the
        // current fill and prevValue becomes 0.5.
        if (Mathf.Abs(this.prevValue - this.value) > 0.1f) {
            this.ActivateBigChangeEffect();
        }
    }

    private void ActivateBigChangeEffect() {
        this.shadow.fillAmount = this.fill.fillAmount;
        this.shadow.color = this.shadowColor;
        this.prevValue = this.value;
    }
}
