/*
 * Drags a UI element with the mouse and docks it into Bool "sockets", where a socket's value being
 * true marks it as occupied. OnDragStarted records the grab point. OnDrag recomputes a target on
 * each call and plugs into the first free socket within snapDist of the mouse. OnDragEnded docks
 * an unplugged element in the nearest free socket or back in the previous one. When
 * smoothDragSpeed converts to true, Update eases the element toward the target; otherwise OnDrag
 * places it at once, and both paths clamp and truncate local coordinates to whole numbers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DraggableMap : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance: any instance's drag sets it, and drag end or disabling any
    /// instance clears it.
    /// </summary>
    public static bool isDragging = false;
    
    public bool clampToCanvas = false;
    public bool clampToParent = false;
    public bool snapToClosest = false;
    public float snapDist = 0;

    public OptionalFloat smoothDragSpeed;

    public Vector2 relativeCenterAdjustment = Vector2.zero;
    public bool snapToCenter = true;

    /// <summary>
    /// A socket whose value is true is skipped by both the snap search in OnDrag and the closest
    /// search in OnDragEnded.
    /// </summary>
    public Bool[] sockets;
    public Bool currentSocket;
    /// <summary>
    /// Start seeds it with the initial socket, Unplug updates it, and OnDragEnded returns here when
    /// snapToClosest is off.
    /// </summary>
    protected Bool prevSocket;

    Vector2 startDragMousePos;
    Vector2 startDragPos;

    Vector3 targetPosition;
    Vector3 currentFloatyPosition;

    protected virtual void Start()
    {
        prevSocket = currentSocket;
    }

    protected virtual void Update()
    {
        if (smoothDragSpeed)
        {
            // The factor is speed times frame time, so speed 10 at 0.02 s covers 20% of the
            // remaining gap each frame.
            currentFloatyPosition = Vector3.Lerp(currentFloatyPosition, targetPosition, smoothDragSpeed * Time.deltaTime);
            transform.position = currentFloatyPosition;

            HandleClamps();

            // Casting to int truncates toward zero, so 12.7 becomes 12 and -3.4 becomes -3.
            transform.localPosition = new Vector3((int)transform.localPosition.x, (int)transform.localPosition.y, (int)transform.localPosition.z);
        }
    }

    public virtual void OnDragStarted()
    {
        isDragging = true;

        startDragMousePos = MainUIHandler.Instance.MousePosition();
        startDragPos = transform.position;
        // Easing starts from the element's current position rather than from the last drag's
        // value.
        currentFloatyPosition = startDragPos;
    }

    public virtual void OnDrag()
    {
        if (!enabled)
        {
            return;
        }

        isDragging = true;

        // Leaving the socket on the first drag movement frees it for other elements and records it
        // in prevSocket.
        if (currentSocket)
        {
            Unplug();
        }

        Vector2 currentMousePos = MainUIHandler.Instance.MousePosition();

        bool shouldSnapIn = false;

        foreach (Bool socket in sockets)
        {
            // Sockets are tested in array order, and the first free one within snapDist wins;
            // PlugIn also moves targetPosition to that socket.
            if (!socket.value && (Vector2.Distance(currentMousePos, socket.transform.position)) < snapDist)
            {
                PlugIn(socket);

                shouldSnapIn = true;
                break;
            }
        }

        if (!shouldSnapIn)
        {
            if (snapToCenter)
            {
                targetPosition = currentMousePos;
            }
            else
            {
                // Keeps the grab offset: start (100,50) with the mouse moving from (110,60) to
                // (130,60) gives a target of (120,50).
                targetPosition = startDragPos + (currentMousePos - startDragMousePos);
            }
        }

        if (!smoothDragSpeed)
        {

            transform.position = targetPosition;

            HandleClamps();



            // The adjustment runs after clamping, so the shifted position is not clamped again.
            AdjustRelativePosition();
            transform.localPosition = new Vector3((int)transform.localPosition.x, (int)transform.localPosition.y, (int)transform.localPosition.z);
        }
    }

    private void HandleClamps()
    {
        if (clampToCanvas)
        {
            // The canvas clamp bounds world position to ±320 by ±180.
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, -320, 320), Mathf.Clamp(transform.position.y, -180, 180), transform.position.z);
        }

        if (clampToParent)
        {
            // The parent clamp bounds local position to half the parent rect size on each axis,
            // and runs after the canvas clamp when both are set.
            float width = transform.parent.GetComponent<RectTransform>().rect.width;
            float height = transform.parent.GetComponent<RectTransform>().rect.height;
            transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -width / 2f, width / 2f), Mathf.Clamp(transform.localPosition.y, -height / 2f, height / 2f), transform.localPosition.z);
        }
    }

    private void AdjustRelativePosition()
    {
        if(relativeCenterAdjustment == Vector2.zero)
        {
            return;
        }

        Vector2 size = GetComponent<RectTransform>().rect.size;

        // Additive shift by a fraction of the element's own size: size (200,100) with adjustment
        // (0.5,0) moves it 100 to the right.
        transform.localPosition += new Vector3(size.x * relativeCenterAdjustment.x, size.y * relativeCenterAdjustment.y);
    }

    public virtual void OnDragEnded()
    {
        if (!enabled)
        {
            return;
        }

        isDragging = false;

        // An element that snapped in during OnDrag stays where it is.
        if (!currentSocket)
        {
            if (snapToClosest)
            {
                Bool closestSocket = null;
                foreach (Bool socket in sockets)
                {
                    if (!socket.value)
                    {
                        // Keeps the free socket with the smallest DistToSocket; on a tie, the
                        // earlier socket is kept.
                        if (closestSocket == null || DistToSocket(socket.transform) < (DistToSocket(closestSocket.transform)))
                        {
                            closestSocket = socket;
                        }
                    }
                }
                // If no socket is free, closestSocket is null and PlugIn leaves the element where
                // it was dropped.
                PlugIn(closestSocket);
            }
            else
            {
                PlugIn(prevSocket);
            }
        }

    }

    private void OnDisable()
    {
        isDragging = false;
    }

    /// <summary>
    /// Virtual, so subclasses can change the metric used by snapToClosest; by default it is the
    /// world distance from this element.
    /// </summary>
    protected virtual float DistToSocket(Transform socket)
    {
        return Vector3.Distance(transform.position, socket.position);
    }

    private void PlugIn(Bool socket)
    {
        if (socket == null)
        {
            return;
        }
        Debug.Log("PLUG IN ! ! !");
        currentSocket = socket;
        // Marking the socket occupied hides it from other elements' searches.
        currentSocket.value = true;

        transform.position = currentSocket.transform.position;
        // The drag and smooth mode's easing then hold the map in its socket, not at the last mouse target.
        targetPosition = currentFloatyPosition = transform.position;

        AdjustRelativePosition();
    }

    void Unplug()
    {
        // prevSocket is overwritten before the null check, so it becomes null when nothing was
        // plugged.
        prevSocket = currentSocket;

        if (!currentSocket)
        {
            return;
        }

        currentSocket.value = false;
        currentSocket = null;
    }
}
