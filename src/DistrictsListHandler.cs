/*
 * At Start, adds one text menu entry per map district under listParent, labelled with its index
 * and upper-cased translated title.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistrictsListHandler : MonoBehaviour
{
    public GameObject textMenuItemPrefab;
    public Transform listParent;
    public GameObject infoPage;

    // Start is called before the first frame update
    void Start()
    {
        foreach (var district in MainUIHandler.Instance.mapScreen.districts)
        {
            var textMenuItemO = Instantiate(textMenuItemPrefab, listParent);
            var textMenuItem = textMenuItemO.GetComponent<BookTextMenuItem>();
            // Every entry links to the same info page, not to a district-specific one.
            textMenuItem.Init($"{district.data.index}. {district.data.title.Translation().ToUpper()}",infoPage);
            textMenuItem.transform.SetAsLastSibling();
        }
    }


}
