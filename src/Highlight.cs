/*
 * Swaps an image's material to the UI handler's highlight material and back to none, falling back
 * to its own Image when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Highlight : MonoBehaviour
{
    public Image display;

    private void Awake()
    {
        if(display == null)
        {
            display = GetComponent<Image>();
        }
    }

    public void Activate()
    {
        display.material = MainUIHandler.Instance.highlightedMaterial;
    }

    public void Deactivate()
    {
        display.material = null;
    }
}
