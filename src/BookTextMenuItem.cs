/*
 * Menu item that sets its label text, then stores its linked page.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookTextMenuItem : BookMenuItem
{
    public Text text;

    public void Init(string text, GameObject page)
    {
        this.text.text = text;
        Init(page);
    }
}
