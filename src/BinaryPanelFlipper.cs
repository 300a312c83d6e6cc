/*
 * Toggle shows the first listed panel that differs from the current one. With alternateDirection
 * set, every Show reverses the flip direction before handing over to the base flipper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BinaryPanelFlipper : PanelFlipper
{
    public bool alternateDirection;

    public List<GameObject> panels;

    public YieldInstruction Toggle(float flipDuration = 0.2f)
    {
        return Show(panels.Find(p => p != currentPanel),flipDuration);
    }

    public override YieldInstruction Show(GameObject newPanel, float flipDuration = 0.2f)
    {
        if (alternateDirection)
        {
            SwapDirection();
        }
        return base.Show(newPanel, flipDuration);
    }
}
