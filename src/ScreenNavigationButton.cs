/*
 * Button that opens a screen when clicked and shows an outline while the pointer is over it. Start
 * adds click, enter and exit entries to the required EventTrigger at runtime, next to any entries
 * set up in the editor. The other methods show, hide or set the screen directly, for example from
 * other events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(EventTrigger))]
public class ScreenNavigationButton : MonoBehaviour
{
    public GameObject screen;
    public Image outline;

    private void Start()
    {
        EventTrigger.Entry clickEntry = new EventTrigger.Entry();
        clickEntry.eventID = EventTriggerType.PointerClick;
        clickEntry.callback.AddListener((BaseEventData eventData) => { ShowScreen(); });
        GetComponent<EventTrigger>().triggers.Add(clickEntry);

        // The outline starts hidden so it only appears after a pointer enter.
        outline.enabled = false;

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((BaseEventData eventData) => { outline.enabled = true; });
        GetComponent<EventTrigger>().triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((BaseEventData eventData) => { outline.enabled = false; });
        GetComponent<EventTrigger>().triggers.Add(exitEntry);
    }

    public void ShowScreen()
    {
        // We got to chekc this, since some buttons are disabled if they are not set yet
        if (screen == null)
        {
            return;
        }
        screen.SetActive(true);
    }

    public void HideScreen()
    {
        screen.SetActive(false);
    }

    public void SetScreenActive(bool active)
    {
        screen.SetActive(active);
    }
}
