/*
 * When enabled and a map location is set, gives this image that location's background, but only if
 * the image has no sprite yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetLocationBackground : MonoBehaviour
{
	private Image display;

	private void OnEnable()
	{
		if (display == null)
		{
			display = GetComponent<Image>();
		}

		if (MainUIHandler.Instance.mapScreen.currentLocation.location != null)
		{
			if (display.sprite == null)
			{
				display.sprite = MainUIHandler.Instance.mapScreen.currentLocation.location.background;
			}
		}
	}
}
