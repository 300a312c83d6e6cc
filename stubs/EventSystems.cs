// Stand-in for UnityEngine.EventSystems: EventTrigger keeps its entries and the host sends pointer events to them (no engine on this machine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public static void Send(GameObject target, EventTriggerType type)
        {
            if (target == null) return;
            foreach (EventTrigger trigger in target.GetComponents<EventTrigger>())
            {
                if (!trigger.isActiveAndEnabled) continue;
                foreach (Entry entry in trigger.triggers.ToArray())
                {
                    if (entry == null || entry.eventID != type || entry.callback == null) continue;
                    try
                    {
                        // Only position is set, from Input.mousePosition; Unity's event system
                        // also fills in button, delta and press details.
                        entry.callback.Invoke(new PointerEventData { position = Input.mousePosition });
                    }
                    catch (Exception e)
                    {
                        PlayerLoop.LogException(e);
                    }
                }
            }
        }

        public static void Click(GameObject target)
        {
            Pointer(target, EventTriggerType.PointerDown, "OnMouseDown");
            Pointer(target, EventTriggerType.PointerUp, "OnMouseUp");
            Pointer(target, EventTriggerType.PointerClick, "OnMouseUpAsButton");
        }

        // A pointer event goes to the object's EventTriggers, or, where it has none, the mouse message to its behaviours.
        public static void Pointer(GameObject target, EventTriggerType type, string message)
        {
            if (target == null) return;
            if (target.GetComponents<EventTrigger>().Length > 0)
            {
                Send(target, type);
                return;
            }
            if (!target.activeInHierarchy) return;
            // Unity sends these mouse messages on collider hits regardless of EventTriggers; here
            // an object with an EventTrigger never gets them.
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>()) PlayerLoop.Send(mb, message);
        }
    }
}
