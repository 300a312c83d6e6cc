/*
 * Turns this object into a stepped rotary dial. A pointer-down from the EventTrigger starts a
 * turn. Update then points the object's up axis at the cursor, after subtracting a fixed offset.
 * It snaps the angle to one of steps positions and invokes OnKnobValueChanged when the step
 * changes. A left-button release, or disabling the component, ends the turn and fires onMouseUp.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleUtil;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class Knob : MonoBehaviour {
    /// <summary>
    /// Number of snap positions per turn, each 360/steps degrees apart (36° for 10). Must be above
    /// zero, since knobValue is taken modulo steps.
    /// </summary>
    public int steps = 10;
    bool inUse;
    public int knobValue;
    //Called when the thing stop spinning
    public UnityEvent onMouseUp;
    public MyIntEvent OnKnobValueChanged;
    void Start()
    {
        // Registers OnMouseDown on the required EventTrigger, so a press on this object starts a
        // turn.
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => { OnMouseDown(); });
        GetComponent<EventTrigger>().triggers.Add(entry);
    }
    public void OnMouseUp()
    {
        if (!enabled)
            return;
        OnMouseUpHandler();
    }

    private void OnMouseUpHandler()
    {
        if (onMouseUp != null)
            onMouseUp.Invoke();
    }

    public void OnMouseDown()
    {
        if (!enabled)
            return;
        inUse = true;
    }

    public void OnDisable()
    {
        inUse = false;
        // Calls the handler directly because OnMouseUp returns early once enabled is false, which
        // it already is here.
        OnMouseUpHandler();
    }

    void Update()
    {
        // A left-button release anywhere ends a turn of the knob.
        if (inUse && Input.GetKeyUp(KeyCode.Mouse0))
        {
            inUse = false;
            OnMouseUp();
        }
        if (inUse)
        {
            Vector2 direction = Input.mousePosition - new Vector3(320, 180, 0) - transform.position;

            transform.up = direction;
            int oldValue = knobValue;
            // Steps count against the angle. With 10 steps, z = 108 gives 10 − 3 = 7, and z = 0 or
            // 350 gives 10, which the modulo folds to 0.
            knobValue = steps - Mathf.RoundToInt(steps * transform.eulerAngles.z / 360f);
            knobValue %= steps;
            if (oldValue != knobValue)
                if (OnKnobValueChanged!=null)
                    OnKnobValueChanged.Invoke(knobValue);
            // Snaps with the same rounding used for knobValue, so the shown angle matches the
            // value. With 10 steps, z = 100 becomes 36 × 3 = 108.
            float z = 360*Mathf.Round(transform.eulerAngles.z/360*steps) / steps;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, z);
        }
    }
}
