/*
 * A clickable map marker for one location. It builds its tooltip from the location's title,
 * district and description, changes sprite and interactivity when its visibility changes, and
 * passes clicks to the map screen.
 */
using UnityEngine;
using UnityEngine.UI;


public class LocationMarker : MonoBehaviour
{
    public LocationData location;
    public Sprite activeSprite, inactiveSprite;
    public Image illustration, border;
    public Color transparent;

    /// <summary>
    /// Returns the first patient who is available for a visit and whose current location is this
    /// one, or the default value when none matches.
    /// </summary>
    public PatientStats FindPatientOnThisLocation =>
        GameDataManager.Instance.PatientStats.Find(p => p.AvailableForVisit && p.currentLocation == location);

    private void Start()
    {
        GetComponent<UIButton>().tooltip = location.title.Translation() + "\n(" + Texts.Original.x_district.Translation(location.district.title.Translation()) + ")" + "\n\n" + location.description.Translation();
    }

    public void SetVisibility(bool visible)
    {
        GetComponent<UIButton>().interactable = visible;
        illustration.sprite = visible ? activeSprite : inactiveSprite;
        GetComponent<UIButton>().normalSprite = visible ? activeSprite : inactiveSprite;
    }

    public void OnClicked()
    {
        MainUIHandler.Instance.mapScreen.OnMarkerClicked(this);
    }
}
