/*
 * Toggle that can also be turned like a knob: each turn of the pointer past 90 degrees around it
 * toggles once, and the click ending such a turn is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITurnToggle : UIToggle
{
    float startAngleToMouse;
    bool isUsingAsKnob;
    public override void Update()
    {
        base.Update();

        float angleToMouse = UIKnob.AngleToMouse(transform);
        if (pressed && Mathf.Abs(Mathf.DeltaAngle(angleToMouse, startAngleToMouse)) > 90)
        {
            DoToggle();
            clickedAudio.Play(1);
            startAngleToMouse = UIKnob.AngleToMouse(transform);
            isUsingAsKnob = true;
        }
    }
    protected override void OnMouseDown()
    {
        if (!interactable)
        {
            return;
        }

        startAngleToMouse = UIKnob.AngleToMouse(transform);
        isUsingAsKnob = false;
        base.OnMouseDown();
    }
    protected override void OnMouseClick()
    {
        // Clears hover and, unless keepPressOnMouseExit is set, pressed, before the click is
        // handled.
        OnMouseExit();
        if (isUsingAsKnob)
        {
            return;
        }
        base.OnMouseClick();
    }
}
