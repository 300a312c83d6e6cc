/*
 * When the sibling Text prefers more than maxWidth, pins the LayoutElement's preferred width to
 * maxWidth and rebuilds the parent layout.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class LayOutElementMaxSize : MonoBehaviour
{
    LayoutElement element;

    public float maxWidth;
    private void OnEnable()
    {
        element = GetComponent<LayoutElement>();
        Update();
    }

    private void Update()
    {
        // The second check stops repeated rebuilds once the width is pinned.
        if (GetComponent<Text>().preferredWidth > maxWidth && element.preferredWidth < maxWidth)
        {
            element.preferredWidth = maxWidth;

            GetComponentInParent<HorizontalLayoutGroup>().CalculateLayoutInputVertical();
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
        }
    }
}
