/*
 * Button that flips an on flag on each click and shows toggleOnSprite or toggleOffSprite as its
 * normal sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggle : UIButton
{
    [SerializeField]
    protected bool on;

    public Sprite toggleOnSprite;
    public Sprite toggleOffSprite;

    public float value
    {
        get => on ? 1 : 0;
        // Any nonzero value turns it on; reading gives 1 or 0.
        set => SetToggle(value != 0);
    }
    public bool IsOn => on;

    protected override void Start()
    {
        base.Start();
        normalSprite = on ? toggleOnSprite : toggleOffSprite;
    }
    protected override void OnMouseClick()
    {
        // Toggling before the base click means the click listeners already see the new state.
        DoToggle();
        base.OnMouseClick();
    }

    public bool DoToggle()
    {
        SetToggle(!on);
        return on;
    }

    public void SetToggle(bool on)
    {
        this.on = on;
        normalSprite = on ? toggleOnSprite : toggleOffSprite;
    }
}
