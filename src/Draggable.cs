/*
 * Moves an object with the mouse and lets it plug into Bool sockets. While dragging, it snaps to
 * the first free socket near the mouse or else follows the mouse, then clamps, offsets and rounds
 * its position to whole units. On release it keeps the socket it holds, or goes to the nearest
 * free socket or back to the previous one. With keepMomentum it keeps gliding after release. Only
 * one drag is tracked at a time, through the static isDragging.
 */
using UnityEngine;
using UnityEngine.UI;

public class Draggable : MonoBehaviour
{
    /// <summary>
    /// The Draggable being dragged, or null; this class, DragOver and DraggableCard use it as a
    /// flag.
    /// </summary>
    public static Draggable isDragging;
    public bool canTriggerDragOver = true;

    public bool clampToCanvas = false;
    public bool clampToParent = false;

    public bool snapToCenter = true;
    public bool snapToClosest = false;
    public float snapDist;
    public Vector2 relativeCenterAdjustment;

    /// <summary>
    /// A socket's value is true while something is plugged into it.
    /// </summary>
    public Bool[] sockets;
    public Bool currentSocket;
    protected Bool prevSocket;

    public bool keepMomentum = false;

    Vector2 startDragMousePos;
    Vector2 startDragPos;

    Vector3 velocity;
    Vector3 prevPosition;


    /// <summary>
    /// Unrounded position, so the integer snapping does not swallow moves smaller than one unit.
    /// </summary>
    Vector3 floatPosition;


    protected virtual void Start()
    {
        prevPosition = transform.localPosition;
        floatPosition = transform.position;
        prevSocket = currentSocket;
    }

    protected virtual void Update()
    {
        if (keepMomentum)
        {
            // Momentum pauses while any Draggable is dragged, not only this one.
            if (!isDragging)
            {
                // Velocity decays at a rate of 10 per second: at 60 fps it keeps about 83% each
                // frame.
                velocity *= 1 - Time.deltaTime * 10;
                floatPosition += velocity;
                transform.position = floatPosition;
                ApplyClampRestrictions();
                AllignOnIntGrid();
            }
            else
            {
                // While dragged, 0.2 of each frame's move is added and the sum is damped by 5/6,
                // giving the release velocity.
                velocity += (transform.localPosition - prevPosition) * 0.2f;
                velocity *= 5f / 6f;
                velocity.z = 0;
                floatPosition = transform.position;
                prevPosition = transform.localPosition;
            }
        }
    }

    public virtual void OnDragStarted()
    {
        ResetVelocity();
        isDragging = this;
        startDragMousePos = MainUIHandler.Instance.MousePosition();
        startDragPos = transform.position;
    }

    public void ResetVelocity()
    {
        velocity = Vector3.zero;
        floatPosition = transform.position;
        prevPosition = transform.localPosition;
    }

    public virtual void OnDrag()
    {
        if (!enabled)
            return;
        isDragging = this;
        // Leaving a socket stores it as prevSocket before the new position is worked out.
        if (currentSocket)
        {
            Unplug();
        }
        Vector2 mousePosition = MainUIHandler.Instance.MousePosition();
        bool plugged = false;
        foreach (var s in sockets)
        {
            // Only free sockets whose center is within snapDist of the mouse are taken, and the
            // first match wins.
            if (!s.value && Vector2.Distance(mousePosition, s.transform.position) < snapDist)
            {
                PlugIn(s);
                plugged = true;
                break;
            }
        }

        if (!plugged)
        {
            if (snapToCenter)
                transform.SetPossition(mousePosition);
            else
            {
                // Without snapToCenter, the object keeps its offset from the mouse at drag start
                // and its own z.
                float z = transform.position.z;
                transform.SetPossition(startDragPos + (mousePosition - startDragMousePos));
                transform.SetZPossition(z);
            }
        }

        ApplyClampRestrictions();
        AdjustRelativePosition();
        AllignOnIntGrid();
    }

    void ApplyClampRestrictions()
    {
        if (clampToCanvas)
        {
            // The canvas clamp uses world coordinates within ±320 by ±180.
            transform.position = new Vector3(
            Mathf.Clamp(transform.position.x, -320, 320),
            Mathf.Clamp(transform.position.y, -180, 180),
            transform.position.z);
        }

        if (clampToParent)
        {
            // The parent clamp keeps the local position between minus and plus half the parent's
            // width and height.
            float w = transform.parent.GetComponent<RectTransform>().rect.width;
            float h = transform.parent.GetComponent<RectTransform>().rect.height;
            transform.localPosition = new Vector3(
            Mathf.Clamp(transform.localPosition.x, -w / 2, w / 2),
            Mathf.Clamp(transform.localPosition.y, -h / 2, h / 2),
            transform.localPosition.z);
        }
    }

    void AllignOnIntGrid()
    {
        // Casting truncates toward zero: -3.7 becomes -3 and 3.7 becomes 3.
        transform.localPosition = new Vector3(
        (int) transform.localPosition.x,
        (int) transform.localPosition.y,
        (int) transform.localPosition.z);
    }

    void AdjustRelativePosition()
    {
        if(relativeCenterAdjustment == Vector2.zero)
            return;
        Vector2 size = GetComponent<RectTransform>().rect.size;
        // Shifts by a fraction of the object's own size: (0.5, 0) on a 40-wide rect moves it 20 to
        // the right.
        transform.localPosition += new Vector3(size.x * relativeCenterAdjustment.x, size.y * relativeCenterAdjustment.y);
    }

    public virtual void OnDragEnded()
    {
        if (!enabled)
            return;
        isDragging = null;
        // An unsocketed release goes to the nearest free socket, or back to prevSocket when
        // snapToClosest is off. With snapToClosest and no free socket, PlugIn gets null and does
        // nothing.
        if (!currentSocket)
        {
            if (snapToClosest)
            {
                Bool closest = null;
                foreach (var s in sockets)
                {
                    if (!s.value)
                    {
                        if (closest == null || DistToSocket(s.transform) < DistToSocket(closest.transform))
                            closest = s;
                    }
                }

                PlugIn(closest);
            }
            else
            {
                PlugIn(prevSocket);
            }
        }
    }

    void OnDisable()
    {
        isDragging = null;
    }

    protected virtual float DistToSocket(Transform socket)
    {
        return Vector3.Distance(transform.position, socket.position);
    }
    

    void PlugIn(Bool socket)
    {
        if (socket == null) return;

        currentSocket = socket;
        // Marks the socket taken and moves onto its position.
        currentSocket.value = true;
        transform.position = currentSocket.transform.position;
        AdjustRelativePosition();
    }

    void Unplug()
    {
        // prevSocket is set even when nothing was plugged, so it becomes null then.
        prevSocket = currentSocket;
        if (!currentSocket) return;
        currentSocket.value = false;
        currentSocket = null;
    }
}
