/*
 * Resizes and places this RectTransform every frame so it fills the gap between the left and right
 * main panel shutters, down to just above the map screen's card panel, following the shutters as
 * they move.
 */
using UnityEngine;

public class MapFrame : MonoBehaviour {
    private RectTransform rectTransform;
    private void Awake(){
        rectTransform = transform as RectTransform;
    }
    private void LateUpdate() {
        var width = GetDistBetweenLeftAndRigthMainPanels();

        var heightAvail = transform.position.y - MainUIHandler.Instance.mapScreen.cardPanel.transform.position.y + 2f;        

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, heightAvail);

        rectTransform.SetXPossition(MainUIHandler.Instance.mainPanelShutterLeft.transform.position.x + (MainUIHandler.Instance.mainPanelShutterLeft.transform as RectTransform).rect.width * 0.5f - 2f);
    }

    /// <summary>
    /// Width is the gap between the shutters' x positions minus 160, so shutters at x 100 and 900
    /// give a frame 640 wide.
    /// </summary>
    private float GetDistBetweenLeftAndRigthMainPanels() {
        return MainUIHandler.Instance.mainPanelShutterRight.transform.position.x - MainUIHandler.Instance.mainPanelShutterLeft.transform.position.x - 160f;
    }
}
