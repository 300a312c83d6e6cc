using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A concrete serializable subclass lets Unity show and save an int event in the Inspector.
/// </summary>
[Serializable]
public class MyIntEvent : UnityEvent<int> { }

// ***** warning: It is required to use these together with an event trigger, as it requires the input system. *****
[RequireComponent(typeof(EventTrigger))]
public class UIKnob : MonoBehaviour {
    /// <summary>
    /// When this is set and not interactable, presses are ignored and any drag in progress is
    /// cancelled.
    /// </summary>
    public CanvasGroup canvasGroup;
    bool inUse;
    public int steps = 10;
    [Range(0, 360)]
    public int maxRotation = 360;
    public int currentStep = 0;
    public float addRotation = 0;
    public bool relativeRotation = false;
    public bool allowOverRotation = false;    // if true: knob can be turned abruptly with no regard for user input, ignoring range.
    public UnityEvent yourCustomEvent;
    public MyIntEvent OnKnobValueChanged;
    float startRotateMouseAngle;
    float startRotateKnobAngle;
    float zeroRefKnobAngle;
    UIButton button;

    public float value
    {
        // With 10 steps, step 3 gives 0.333. The setter truncates, so 0.5 gives step 4. A steps
        // value of 1 divides by zero.
        get { return currentStep / (float)(steps - 1); }
        set { currentStep = (int)((steps - 1) * value); }
    }

    void Awake()
    {
        // The zero reference is captured from the starting rotation plus addRotation.
        UseCurrentRotationAsZeorRef();
    }

    private void Start() {
        var trigger = new EventTrigger.Entry();
        trigger.eventID = EventTriggerType.PointerDown;
        trigger.callback.AddListener((eventData) => OnMouseDown());
        GetComponent<EventTrigger>().triggers.Add(trigger);
        // The button may be absent; every use checks it first.
        button = GetComponent<UIButton>();
    }

    public void UseCurrentRotationAsZeorRef()
    {
        zeroRefKnobAngle = transform.eulerAngles.z + addRotation;
    }

    public void TweenToZero()
    {
        // Sets the step and the rotation at once; OnKnobValueChanged is not raised.
        value = 0;
        transform.eulerAngles = new Vector3(0, 0, zeroRefKnobAngle);
    }

    public void OnMouseUp()    // when user lets go of mouse button
    {
        if (canvasGroup && !canvasGroup.interactable)
            return;

        if (!enabled)
            return;

        OnMouseUpHandler();
    }

    void OnMouseUpHandler()
    {
        if (!inUse)
            return;

        inUse = false;

        if (button)
            button.overrideMaterial = null;

        if (yourCustomEvent != null)
            yourCustomEvent.Invoke();
    }

    public void OnMouseDown()  // when user presses down on knob
    {
        if (canvasGroup && !canvasGroup.interactable)
            return;

        if (!enabled)
            return;

        inUse = true;
        startRotateMouseAngle = AngleToMouse();
        startRotateKnobAngle = transform.eulerAngles.z;
    }

    public void OnDisable()
    {
        // Ends a drag in progress, so yourCustomEvent still fires when the knob is disabled
        // mid-turn.
        OnMouseUpHandler();   // cancel use if we are disabled

        if (button)
            button.overrideMaterial = null;
    }

    void Update()
    {
        // While non-interactable, a drag is dropped without raising yourCustomEvent.
        if (!enabled || (canvasGroup && !canvasGroup.interactable)) {
            inUse = false;

            if (button)
                button.overrideMaterial = null;

            return;
        }

        // A left-button release anywhere on screen ends the drag.
        if (Input.GetKeyUp(KeyCode.Mouse0))   // seems to be no callback for when player releases mouse off this knob..?
            OnMouseUp();


        if (inUse)      // usermouse interaction
        {
            int oldStep = currentStep;

            if (button)
                button.overrideMaterial = button.pressedMaterial;


            // find angle between mouse and knob
            float mouseAngle = AngleToMouse();
            if(relativeRotation)
                mouseAngle += -startRotateMouseAngle + startRotateKnobAngle;   // with this, the knob does not have to go to the same direction as the mouse button
            
            // For example, -100 becomes 260. Adding 360 once covers any angle down to -360.
            mouseAngle = (mouseAngle + 360f) % 360f;                  // in range 0-360


            // angle relative to the zero reference
            float calculatedKnobAngle = mouseAngle - zeroRefKnobAngle;
            // These steps put the angle in [-360, 0). For example, mouse 30 and zero 90 give -60,
            // while mouse 120 and zero 90 give -330. Abs then turns clockwise travel into a
            // positive step.
            calculatedKnobAngle += 360;  // correct for if it's one rounding
            calculatedKnobAngle %= 360;
            calculatedKnobAngle -= 360;

            // A full circle has its first and last positions coincide, so it uses steps intervals.
            // A partial range uses steps - 1 so both ends are reachable. For example, 10 steps
            // over 270 degrees gives 9 intervals of 30 degrees.
            int totalSteps = (maxRotation < 360 ? steps - 1 : steps);
            int calculatedStep = Mathf.Abs(Mathf.RoundToInt(totalSteps * calculatedKnobAngle / maxRotation));
            
            // A relative jump of more than a quarter of the steps, or an out-of-range step, snaps
            // to the nearer end. For example, with 10 steps and old step 3, the knob goes to 0
            // because 3 < 7. allowOverRotation wraps instead.
            if ((relativeRotation && Mathf.Abs(oldStep - calculatedStep) > steps / 4) || calculatedStep >= steps)   // filter out unrealistic turns, i.e. if we are relative and the calculated step has changed a lot for a small amount of moving the mouse, or the step is out of range
            {
                if (!allowOverRotation)
                    calculatedStep = oldStep < (steps - oldStep) ? 0 : steps - 1;
                else
                    calculatedStep = calculatedStep % steps;
            }
            else
                calculatedStep = calculatedStep % steps;

            currentStep = calculatedStep;

            if (oldStep != currentStep && OnKnobValueChanged != null) // New step
                OnKnobValueChanged.Invoke(currentStep);

            // The rotation is drawn from the snapped step, so the knob moves in discrete jumps.
            // Negative values turn it clockwise. For example, step 2 of 10 over 360 degrees gives
            // -72.
            float knobNewRot = (float)(currentStep * -maxRotation) / totalSteps + zeroRefKnobAngle;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, knobNewRot);
        }
    }

    float AngleToMouse()
    {
        return AngleToMouse(transform);
    }

    public static float AngleToMouse(Transform center)
    {
        Vector3 mousePos = MainUIHandler.Instance.MousePosition();
        float angle = Mathf.Atan2(mousePos.y - center.position.y, mousePos.x - center.position.x);

        // Converts radians to degrees and subtracts 90, so 0 means the pointer is straight above
        // the centre.
        return -90f + (angle * 180) / Mathf.PI;
    }
}
