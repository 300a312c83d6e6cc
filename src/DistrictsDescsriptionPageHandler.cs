/*
 * At Start, appends each map district's number, upper-cased translated title and description to
 * one of two page texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistrictsDescsriptionPageHandler : MonoBehaviour
{
    public Text page1;
    public Text page2;
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("SET UP DISTRICTS DESCRIPTIONS!");
        foreach (var district in MainUIHandler.Instance.mapScreen.districts)
        {
            // Indices up to 3 go to the first page, all others to the second; blank lines separate
            // entries within a page.
            Text targetPage = district.data.index <= 3 ? page1 : page2;
            if(!string.IsNullOrEmpty(targetPage.text)) {
                targetPage.text += "\n\n";
            }
            targetPage.text += $"{district.data.index}. {district.data.title.Translation().ToUpper()}\n{district.data.description.Translation()}";
        }
    }
}
