/*
 * Fills a device's book page at Start from its data: translated title, effects text, and flavor
 * plus explanation separated by a blank line.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevicePage : MonoBehaviour
{
    public DeviceData data;
    public Text title;
    public Text effect;
    public Text flavor;
    public Image symptomDisplay;

    void Start()
    {
        // A custom book icon wins; otherwise a device with positive power and a worksWith entry
        // shows that entry's 72x72 icon; otherwise the icon is hidden.
        if(data.customBookIcon)
        {
            symptomDisplay.sprite = data.customBookIcon;
        }
        else if(data.powerLevel > 0 && data.worksWith.Count > 0)
        {
            symptomDisplay.sprite = data.worksWith[0].icon72x72;
        }
        else 
        {
            symptomDisplay.enabled = false;
        }
        title.text = data.title.Translation();

        effect.text = data.GetTranslatedEffectsDescription();

        flavor.text = $"{data.GetTranslatedFlavor()}\n\n{data.explanation.Translation()}";
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
