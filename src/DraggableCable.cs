/*
 * Picks the closest socket by horizontal distance only.
 */
using UnityEngine;

public class DraggableCable : Draggable
{
    protected override float DistToSocket(Transform socket)
    {
        return Mathf.Abs(transform.position.x - socket.position.x);
    }
}
