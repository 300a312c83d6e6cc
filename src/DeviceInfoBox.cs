/*
 * List entry for a device: Init links the page, then fills illustration, translated title and
 * effects description from the device data.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceInfoBox : BookMenuItem
{
    DeviceData data;
    public Image image;
    public Text title;
    public Text description;
    public void Init(DeviceData data, GameObject page)
    {
        Init(page);
        this.data = data;
        image.sprite = data.cardIllustration;
        title.text = data.title.Translation();
        description.text = data.GetTranslatedEffectsDescription();
    }
}
