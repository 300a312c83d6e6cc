/*
 * Draws a face's eyes for an expression. SetExpression picks the open-eye sprite and decides
 * whether the closed-eye overlay shows, and Update reapplies the stored expression every frame so
 * that blinks take effect. DoIdleBlinking must be started as a coroutine by a caller; it turns
 * isBlinking on for 0.1 seconds at random intervals, and SetExpression reads that flag. Face also
 * calls SetExpression each frame with its own current expression.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Eyes : MonoBehaviour
{
    public Image open, closed;

    public Sprite neutral;
    public Sprite angry;
    public Sprite sad;

    public bool isBlinking;

    public Face.Expression currentExpression;

    /// <summary>
    /// Reapplying every frame is what makes the blink flag visible, even when nobody calls
    /// SetExpression.
    /// </summary>
    void Update()
    {
        SetExpression(currentExpression);
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Clears the flag so that a blink cut short by disabling doesn't leave the eyes shown closed.
    /// </summary>
    private void OnDisable()
    {
        isBlinking = false;
    }

    /// <summary>
    /// Runs forever. While DeviceSelector.isInTreatment is true, or the multiplier is 0, it only
    /// checks again each frame. A larger multiplier shortens the gap between blinks.
    /// </summary>
    public IEnumerator DoIdleBlinking(float blinkAmountMultiplier)
    {
        WaitForSeconds blinkDurationWait = new WaitForSeconds(0.1f);
        while (true)
        {
            if (!DeviceSelector.isInTreatment && blinkAmountMultiplier != 0)
            {
                // Example: a multiplier of 2 gives gaps between 0.125 and 5 seconds, while 0.5
                // gives gaps between 0.5 and 20 seconds.
                float minWait = 0.25f / blinkAmountMultiplier;
                float maxWait = 10f / blinkAmountMultiplier;
                float waitTime = Random.Range(minWait, maxWait);
                // Large multipliers are clamped here: 10 gives a range of 0.025 to 1, and any draw
                // below 0.1 is raised to 0.1.
                waitTime = Mathf.Max(0.1f, waitTime);
                yield return new WaitForSeconds(waitTime);
                isBlinking = true;
                yield return blinkDurationWait;
                isBlinking = false;
            }
            // Yielding each loop stops the paused branch from spinning within a single frame.
            yield return null;
        }
    }

    public void SetExpression(Face.Expression expression)
    {
        currentExpression = expression;

        // The blink state is applied first. The cases below that call SetEyesOpen(false) override
        // it, so those expressions show closed eyes even between blinks.
        SetEyesOpen(!isBlinking);

        // Only three open-eye sprites exist, so every expression maps to neutral, angry or sad.
        // Any value outside the listed cases keeps the previous sprite.
        switch (currentExpression)
        {
            case Face.Expression.Neutral:
                open.sprite = neutral;
                break;
            case Face.Expression.Angry:
                open.sprite = angry;
                break;
            case Face.Expression.Happy:
                open.sprite = neutral;
                break;
            case Face.Expression.Sad:
                open.sprite = sad;
                break;
            case Face.Expression.Sleepy:
                SetEyesOpen(false);
                open.sprite = neutral;
                break;
            case Face.Expression.Sceptical:
                open.sprite = angry;
                break;
            case Face.Expression.Unwilling:
                SetEyesOpen(false);
                open.sprite = angry;
                break;
            case Face.Expression.Worried:
                open.sprite = sad;
                break;
            case Face.Expression.Defeated:
                SetEyesOpen(false);
                open.sprite = sad;
                break;
            case Face.Expression.Frightened:
                open.sprite = neutral;
                break;
            case Face.Expression.Anxious:
                open.sprite = sad;
                break;
            case Face.Expression.Denial:
                SetEyesOpen(false);
                open.sprite = angry;
                break;
            case Face.Expression.Malicious:
                open.sprite = angry;
                break;
            case Face.Expression.Secretive:
                SetEyesOpen(false);
                open.sprite = angry;
                break;
            case Face.Expression.Compliant:
                open.sprite = sad;
                break;
            case Face.Expression.Adorable:
                SetEyesOpen(false);
                open.sprite = sad;
                break;
            case Face.Expression.Peaceful:
                SetEyesOpen(false);
                open.sprite = neutral;
                break;
            case Face.Expression.Sour:
                open.sprite = neutral;
                break;
            case Face.Expression.Disappointed:
                SetEyesOpen(false);
                open.sprite = neutral;
                break;
            case Face.Expression.Upset:
                open.sprite = angry;
                break;
            case Face.Expression.Mourning:
                SetEyesOpen(false);
                open.sprite = sad;
                break;
            case Face.Expression.Surprised:
                open.sprite = neutral;
                break;
            case Face.Expression.Shouting:
                open.sprite = angry;
                break;
            case Face.Expression.Stunned:
                open.sprite = sad;
                break;
            case Face.Expression.Disgusted:
                SetEyesOpen(false);
                open.sprite = angry;
                break;
            case Face.Expression.Enthusiastic:
                open.sprite = neutral;
                break;
            case Face.Expression.Relieved:
                SetEyesOpen(false);
                open.sprite = sad;
                break;
            case Face.Expression.Dead:
                SetEyesOpen(false);
                open.sprite = neutral;
                break;
            case Face.Expression.Grieving:
                SetEyesOpen(false);
                open.sprite = sad;
                break;
            case Face.Expression.Disbelieve:
                open.sprite = sad;
                break;
            case Face.Expression.Terrified:
                open.sprite = sad;
                break;
            case Face.Expression.BlindRage:
                SetEyesOpen(false);
                open.sprite = angry;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only the closed overlay is toggled; the open image stays enabled underneath and is covered
    /// while closed.
    /// </summary>
    public void SetEyesOpen(bool open)
    {
        closed.enabled = !open;
    }
}
