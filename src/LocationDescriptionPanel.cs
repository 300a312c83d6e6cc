/*
 * Shows a location's translated title and description behind a shutter that closes for a new
 * location before the text changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationDescriptionPanel : MonoBehaviour
{
    public Text title;
    public Text description;

    public ScreenShutHandler shutter;

    public LocationData lastLocation;

    /// <summary>
    /// A null location only closes the shutter.
    /// </summary>
    public void Show(LocationData location)
    {
        if (location == null)
        {
            Hide();
            return;
        }
        StartCoroutine(DoShowFlow(location));
    }

    System.Collections.IEnumerator DoShowFlow(LocationData location)
    {
        // Shutter closes only on location change.
        if (location != lastLocation)
            yield return shutter.Close();

        lastLocation = location;

        title.text = location.title.Translation();
        description.text = location.description.Translation();
        shutter.Open();
    }

    public void Hide()
    {
        shutter.Close();
    }
}
