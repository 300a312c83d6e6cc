/*
 * Menu entry that stores a linked page and, when clicked, asks the book controller to open it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookMenuItem : MonoBehaviour
{
    public GameObject linkPage;

    public virtual void Awake()
    {
        LocalizedFontHandler.HandleAllSubTexts(this);
    }

    public void Init(GameObject page)
    {
        linkPage = page;
    }

    public void OnItemClicked()
    {
        BookController.Instance.GoToPage(linkPage);
    }
}
