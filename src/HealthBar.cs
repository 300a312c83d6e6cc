/*
 * Shows a value between 0 and 1 as an image fill that eases toward its target, plus a shadow image
 * that marks large changes. SetValue stores the clamped target. Update animates the fill, fades
 * the shadow once the fill settles, watches for jumps over 0.1 during treatment and lifts an
 * expired cooldown. A big change either holds the shadow at the displayed fill or, with
 * regenPersonality, starts a coroutine that grows the shadow and grants a personality point when
 * it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    [Header("UI")]
    public Image fill;
    public Image shadow;
    public GameObject panel;
    public GameObject emptyPanel;
    public PanelFlipper flipper;

    [Header("Stats")]
    [SerializeField, Range(0, 1)]
    float value;
    [Range(0, 10)]
    public float barEffectSpeed;

    float prevValue;

    Color healthColor;
    Color shadowColor;
    Color transparent;
    
    [HideInInspector]
    public CooldownInfo coolDownInfo = new CooldownInfo();

    public bool regenPersonality;
    float regenLoad = 0;
    Coroutine regenRoutine;
    void Awake()
    {
        flipper.currentPanel = emptyPanel;
        healthColor = fill.color;
        // The shadow uses the fill color at 0.65 alpha; transparent is the same color at alpha 0.
        shadowColor = new Color(healthColor.r, healthColor.g, healthColor.b, 0.65f);
        transparent = new Color(healthColor.r, healthColor.g, healthColor.b, 0f);

    }


    void Update()
    {
        if (DeviceSelector.isInTreatment)
        {
            MonotorForBigChanges();
        }

        // The step grows with the gap. With fill 0.2, target 0.8, speed 5 and a 0.02 s frame, t =
        // 0.02·5·1.6 = 0.16, so the fill becomes 0.296.
        fill.fillAmount = Mathf.Lerp(fill.fillAmount, value, Time.deltaTime * barEffectSpeed * (1 + Mathf.Abs(fill.fillAmount - value)));

        // Snapping the last 0.01 lets the exact equality check below succeed.
        if (Mathf.Abs(fill.fillAmount - value) <= 0.01f)
        {
            fill.fillAmount = value;
        }

        // The shadow fades only once the fill has reached the target and no regen is running.
        if (regenRoutine == null && fill.fillAmount == value)
        {
            shadow.color = Color.Lerp(shadow.color, transparent, Time.deltaTime * barEffectSpeed * 2);
        }

        if (coolDownInfo.isOnCooldown)
        {
            if (!coolDownInfo.ShouldStillBeOnCooldown())
            {
                coolDownInfo.RemoveCoolDown();

                Show();
            }
        }
    }

    public float BarAnimationDiff()
    {
        return fill.fillAmount - value;
    }

    public void Show(bool show = true)
    {
        flipper.Show(show ? panel : emptyPanel);
    }

    public void SetOnCooldown(int duration)
    {
        coolDownInfo.SetOnCooldown(duration);

        Show(false);

        AudioHandler.Instance.lockBar.Play();
    }

    public void SetFokus()
    {
        StartCoroutine(DoSetFocus());
    }

    public IEnumerator DoSetFocus()
    {
        yield return flipper.Show(emptyPanel);
        yield return flipper.Show(panel);
    }

    public void SetValue(float value, bool forceBigChangeEffect = false)
    {
        this.value = Mathf.Clamp01(value);

        if (forceBigChangeEffect)
        {
            ActivateBigChangeEffect();
        }
    }

    public void UpdateVisualsInstant()
    {
        fill.fillAmount = value;
        shadow.color = transparent;
    }

    void MonotorForBigChanges()
    {
        // Only ActivateBigChangeEffect updates prevValue, so a jump over 0.1 fires once and later
        // small changes add up against it.
        if (Mathf.Abs(prevValue - value) > (1f / 10f))
        {
            ActivateBigChangeEffect();
        }
    }

    void ActivateBigChangeEffect()
    {
        if (regenRoutine != null)
        {
            StopCoroutine(regenRoutine);
            regenRoutine = null;
        }

        if (regenPersonality)
        {
            // The regen shadow starts at the displayed fill and grows past it; once full it grants a
            // personality point.
            regenRoutine = StartCoroutine(DoRegen());
        }
        else
        {
            // Because the fill still lags, the shadow stays at the old level while the fill moves,
            // showing how big the change is.
            shadow.fillAmount = fill.fillAmount;
        }
        shadow.color = shadowColor;

        prevValue = value;
    }

    IEnumerator DoRegen()
    {
        shadow.fillAmount = fill.fillAmount;
        regenLoad = 0;
        shadow.color = shadowColor;

        yield return new WaitForSeconds(0);

        var wait = new WaitForSeconds(0.05f);
        while (regenLoad < 1)
        {
            // Adding 0.002 every 0.05 s takes 500 steps, about 25 seconds of scaled time, to reach
            // 1.
            regenLoad += 0.002f;

            shadow.color = shadowColor;
            // The shadow reaches at most one sixth of the full bar beyond the current fill.
            shadow.fillAmount = fill.fillAmount + regenLoad / 6;

            yield return wait;
        }

        GameDataManager.Instance.currentPatient.personalityPoints = Mathf.Min(GameDataManager.Instance.currentPatient.personalityPoints + 1, 6);

        regenRoutine = null;
    }
}
