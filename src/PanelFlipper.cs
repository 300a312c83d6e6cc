/*
 * Swaps one UI panel for another with a card-flip animation, hinged on the edge that direction
 * names. As a plain serializable class it borrows MainUIHandler to run its coroutines and tweens.
 * It keeps the running flip in currentFlip so that a new Show can stop it, and it updates
 * currentPanel at once, before the animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PanelFlipper
{
    public AudioInfo sound;
    public GameObject currentPanel;
    public Direction direction;
    public AnimationCurve tweenCurve;
    private Coroutine currentFlip;
    /// <summary>
    /// Returns null when the panel is already current; otherwise it returns a wait of flipDuration
    /// that the caller can yield on.
    /// </summary>
    public virtual YieldInstruction Show(GameObject newPanel, float flipDuration=0.2f)
    {
        if (newPanel == currentPanel) return null;
        GameObject previousPanel = currentPanel;
        currentPanel = newPanel;
        if (currentFlip != null)
        {
            MainUIHandler.Instance.StopCoroutine(currentFlip);
        }
        currentFlip = MainUIHandler.Instance.StartCoroutine(DoFlip(newPanel, previousPanel, flipDuration));
        return new WaitForSeconds(flipDuration);
    }

    IEnumerator DoFlip(GameObject flipTo, GameObject flipFrom, float duration = 0.2f)
    {
        // With a null side nothing animates, although currentPanel has already changed.
        if (flipTo == null || flipFrom == null)
            yield break;
        if (duration == 0)
        {
            flipFrom.SetActive(false);
            flipTo.SetActive(true);
            flipTo.GetComponent<RectTransform>().eulerAngles = Vector3.zero;
        }
        else
        {
            sound?.Play();

            flipFrom.SetActive(true);
            flipTo.gameObject.SetActive(true);
            // The incoming panel always turns over a fixed 0.2 s, while the outgoing one uses
            // duration and is the one awaited.
            MainUIHandler.Instance.Tween((p) => { Rotate(flipTo.gameObject, p, 1); },0.2f, 0, tweenCurve);
            yield return MainUIHandler.Instance.Tween((p) => { Rotate(flipFrom.gameObject, 1-p, -1); },duration, 0, tweenCurve);
            flipFrom.SetActive(false);
            currentFlip = null;
        }
    }

    public void SwapDirection()
    {
        switch (direction)
        {
            case Direction.FromTop: direction = Direction.FromBottom; break;
            case Direction.FromBottom: direction = Direction.FromTop; break;
            case Direction.FromLeft: direction = Direction.FromRight; break;
            case Direction.FromRight: direction = Direction.FromLeft; break;
        }
    }

    /// <summary>
    /// Progress 0 leaves the panel edge-on at 90 degrees, shifted half its size along the flip
    /// axis; progress 1 lays it flat and centered. Example: progress 0.5 gives 45 degrees and an
    /// offset of cos(45°) ≈ 0.71 of the half size. The outgoing panel is driven with 1 - p and sign
    /// -1, so it turns away toward the opposite side.
    /// </summary>
    private void Rotate(GameObject objectToRotate, float progress, int sign)
    {
        var rectTransform = objectToRotate.GetComponent<RectTransform>();
        if (direction == Direction.FromTop || direction == Direction.FromBottom)
        {
            bool isTop = direction == Direction.FromTop;
            var angle = 90 - progress * 90;
            rectTransform.eulerAngles =new Vector3(angle, 0, 0);
            rectTransform.localPosition =new Vector2(objectToRotate.transform.localPosition.x,
                (isTop ? 1 : -1) * sign * Mathf.Cos(progress * Mathf.PI / 2) *rectTransform.rect.height/2);

            // At exactly 90 degrees the panel is deactivated, so an edge-on panel is never drawn.
            objectToRotate.SetActive(angle<90 && angle > -90);
        }
        else
        {
            bool isRight = direction == Direction.FromRight;
            var angle = 90 - progress * 90;
            rectTransform.eulerAngles =new Vector3(0,angle, 0);
            rectTransform.localPosition = new Vector2((isRight ? 1 : -1) * sign * Mathf.Cos(progress * Mathf.PI/2) * rectTransform.rect.width/2,
                objectToRotate.transform.localPosition.y);

            objectToRotate.SetActive(angle < 90 && angle > -90);
        }
    }

    public enum Direction
    {
        FromTop,
        FromBottom,
        FromLeft,
        FromRight
    }

}
