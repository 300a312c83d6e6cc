/*
 * Book section that reports zero pages and returns false from both turn methods; its two page
 * lists are not read here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookDeviceSection : BookSection
{
    public List<GameObject> allPages;
    public List<GameObject> unlockedPages;

    public override int NumberOfPages()
    {
        return 0;
    }

    public override bool ShowNextPage()
    {
        return false;
    }

    public override bool ShowPrevPage()
    {
        return false;
    }
}
