/*
 * Keeps an arrow at the edge of the map viewport that points toward a location marker. Each frame,
 * Update picks a direction from the marker's offset relative to the viewport position and rotates
 * the arrow to match. It then sets the arrow beside the marker on that side, clamps it into the
 * viewport inset by 24 units per side, and rounds its position. Update reads the RectTransform
 * that only SetLocation caches, so SetLocation has to be called first.
 */
using UnityEngine;
using UnityEngine.UI;
public class LocationArrow : MonoBehaviour
{
    [SerializeField]
    private Text infoText;
    [SerializeField]
    private LocationMarker locationMarker;
    private RectTransform locationRect;

    private Direction directionToLocation;

    public void SetLocation(LocationMarker locationMarker)
    {
        this.locationMarker = locationMarker;
        locationRect = locationMarker.GetComponent<RectTransform>();
    }

    private void Update()
    {
        RectTransform viewPort = MainUIHandler.Instance.mapScreen.GetViewPort();
        Vector2 distance = this.locationMarker.transform.position - viewPort.position;

        float offSet = 24f;
        Rect croppedViewPort = viewPort.rect;
        // Insets the viewport rect by 24 on every side, so 640×360 becomes 592×312.
        croppedViewPort.width += -offSet * 2;
        croppedViewPort.height += -offSet * 2;
        croppedViewPort.x += offSet;
        croppedViewPort.y += offSet;

        // East or West needs the horizontal offset to dominate and reach half the cropped width.
        // With a 592 width, an offset of (400, 50) gives East.
        if (Mathf.Abs(distance.y) < Mathf.Abs(distance.x) && Mathf.Abs(distance.x) >= croppedViewPort.width * 0.5f)
        {
            directionToLocation = distance.x > 0 ? Direction.East : Direction.West;
        }
        else
        {
            // Any other case is North when the vertical offset exceeds half the cropped height
            // minus half the marker height minus 24, and South otherwise.
            directionToLocation = distance.y > croppedViewPort.height * 0.5f - locationRect.rect.height * 0.5f - offSet ? Direction.North : Direction.South;
        }


        switch (directionToLocation)
        {
            case Direction.North:
                transform.SetLocalEulerZAngle(90);
                // Points at 90 degrees, centred horizontally, 24 units below the marker's bottom
                // edge.
                transform.SetPossition(locationRect.rect.center.x + locationRect.position.x, locationRect.rect.yMin + locationRect.position.y - offSet);
                break;
            case Direction.East:
                transform.SetLocalEulerZAngle(0);
                transform.SetPossition(locationRect.rect.xMin + locationRect.position.x - offSet, locationRect.rect.center.y + locationRect.position.y);
                break;
            case Direction.South:
                transform.SetLocalEulerZAngle(-90);
                transform.SetPossition(locationRect.rect.center.x + locationRect.position.x, locationRect.rect.yMax + locationRect.position.y + offSet);
                break;
            case Direction.West:
                transform.SetLocalEulerZAngle(-180);
                transform.SetPossition(locationRect.rect.xMax + locationRect.position.x + offSet, locationRect.rect.center.y + locationRect.position.y);
                break;
            default:
                break;
        }

        


        // The clamp works in world space against the cropped rect offset by the viewport position,
        // so the arrow stays within the inset area.
        transform.SetYPossition(Mathf.Min(transform.position.y, croppedViewPort.yMax + viewPort.position.y));
        transform.SetYPossition(Mathf.Max(transform.position.y, croppedViewPort.yMin + viewPort.position.y));

        transform.SetXPossition(Mathf.Min(transform.position.x, croppedViewPort.xMax + viewPort.position.x));
        transform.SetXPossition(Mathf.Max(transform.position.x, croppedViewPort.xMin + viewPort.position.x));

        transform.RoundLocalPossition();

        // Resetting the text's world rotation keeps it upright whichever way the arrow turns.
        infoText.transform.SetGlobalEulerZAngle(0);
    }

    public void OnClick()
    {
        locationMarker.OnClicked();
    }

    enum Direction
    {
        North,
        East,
        South,
        West
    }
}
