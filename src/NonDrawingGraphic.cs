/*
 * A UI Graphic that renders nothing: dirty marks are ignored and the mesh is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class NonDrawingGraphic : Graphic
{
    public override void SetMaterialDirty() { return; }
    public override void SetVerticesDirty() { return; }

    protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); return; }
}
