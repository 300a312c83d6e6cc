/*
 * Raises OnDragOver when a Draggable that allows drag-over is dragged into this rect, and
 * OnNotDragOver when that stops, checking the mouse each frame.
 */
using UnityEngine;
using UnityEngine.Events;

public class DragOver : MonoBehaviour
{
    RectTransform rectTransform;
    public UnityEvent OnDragOver;
    public UnityEvent OnNotDragOver;
    public bool onlyFireOnStateChange = true;
    public bool ignoreDragThatHasNeverLeftRect;
    bool wasDraggingOver;
    bool mouseWasInRect;
    
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        bool mouseInRect = IsMouseWithinRect(rectTransform);
        bool dragging = Draggable.isDragging && Draggable.isDragging.canTriggerDragOver && mouseInRect;
        // Fires only on a change, unless onlyFireOnStateChange is off; then it fires every frame.
        if (dragging != wasDraggingOver || !onlyFireOnStateChange)
        {
            wasDraggingOver = dragging;
            if (dragging)
            {
                // With ignoreDragThatHasNeverLeftRect set, a drag that began inside the rect does
                // not fire until the mouse leaves and enters again.
                if(mouseInRect != mouseWasInRect || !ignoreDragThatHasNeverLeftRect)
                    OnDragOver?.Invoke();
            }
            else
            {
                OnNotDragOver?.Invoke();
            }
        }

        mouseWasInRect = mouseInRect;
    }

    public static bool IsMouseWithinRect(RectTransform rectTransform)
    {
        Vector3 point = MainUIHandler.Instance.MousePosition();
        // The rect is measured from the pivot, so the mouse is offset by the world position before
        // the test.
        return rectTransform.rect.Contains(point - rectTransform.position);
    }
}
