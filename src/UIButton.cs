/*
 * Pointer-driven button. An EventTrigger added in Awake routes click, down, up, enter and exit to
 * handlers that set the hover, pressed and selected flags. Every Update chooses a sprite, material
 * and colour for the display graphics from those flags in a fixed priority, with the public
 * override properties winning, and can copy the material or colour onto child graphics. Clicks
 * invoke the serialized UnityEvent, play audio, can forward to a parent UIButton and can clear
 * listeners. Selection lasts until Deselect, disabling, or setting interactable to false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Events;

[Localize]
public class UIButton : MonoBehaviour
{
    [Header("Interaction")]
    [SerializeField]
    private bool _interactable = true;

    public Material overrideMaterial { get; set; }
    /// <summary>
    /// Set by other components; while non-null each beats every state-based choice in Update.
    /// </summary>
    public ColorData overrideColor { get; set; }

    public Sprite overrideSprite { get; set; }
    public bool selected { get; private set; }
    public bool pressed { get; protected set; }
    public CanvasGroup canvasGroup;
    [TextArea]
    [Localize]
    public string tooltip;
    public OptionalFloat hideTooltipDelay;

    [SerializeField]
    private bool notifyParentButtonAboutClick = false;
    [SerializeField]
    private Graphic displayGraphics;
    [SerializeField]
    private Graphic coloredDisplay;

    [Space]
    public bool keepPressOnMouseExit = false;

    [Header("Audio")]
    public AudioInfo hoverAudio;
    public AudioInfo pressedAudio, clickedAudio;

    [Header("Materials")]
    public Material normalMaterial;

    public Material highlightMaterial, pressedMaterial, selectedMaterial, disabledMaterial;
    public bool applyToChildren = false;

    private Material lastMaterial;

    [Header("Sprites")]
    public bool getNormalSpriteFromImage = false;

    public Sprite normalSprite;
    private Sprite initialSprite;

    public Sprite hoverSprite, pressedSprite, selectedSprite, disabledSprite;

    [Header("Color")]
    public ColorData normalColor;

    public ColorData highlightedColor, selectedColor, disabledColor;

    private Color lastColor;
    public bool applyColorToChildren = false;

    public bool interactable
    {
        // Both the serialized flag and any assigned CanvasGroup must allow interaction; setting
        // false also drops selection.
        get => IsCanvasGroupInteractable() && _interactable;
        set
        {
            _interactable = value;
            if (!value)
            {
                selected = false;
            }
        }
    }

    private bool hover;

    private void OnEnable()
    {
        // Refreshes the visuals at once, so the first frame after enabling matches the current
        // state.
        Update();
    }

    protected virtual void Start()
    {
    }

    private EventTrigger trigger;

    [SerializeField]
    private UnityEvent OnClickEvent, OnPressedEvent;

    public bool clearEventsOnClick = false;

    private void Awake()
    {
        interactable = _interactable;
        displayGraphics = displayGraphics ?? GetComponent<Graphic>();
        coloredDisplay = coloredDisplay ?? GetComponent<Graphic>();
        if (displayGraphics != null)
        {
            if (displayGraphics is Image image)
            {
                // Kept as the fallback sprite for when normalSprite is unset.
                initialSprite = image.sprite;
            }
        }
        // Pointer events reach the handlers below through the entries added to this trigger.
        trigger = gameObject.AddComponent<EventTrigger>();

        var pointerClickEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        pointerClickEntry.callback.AddListener((eventData) => { OnMouseClick(); });
        trigger.triggers.Add(pointerClickEntry);

        var pointerDownEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        pointerDownEntry.callback.AddListener((eventData) => { OnMouseDown(); });
        trigger.triggers.Add(pointerDownEntry);

        var pointerUpEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        pointerUpEntry.callback.AddListener((eventData) => { OnMouseUp(); });
        trigger.triggers.Add(pointerUpEntry);

        var pointerEnterEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        pointerEnterEntry.callback.AddListener((eventData) => OnMouseEnter());
        trigger.triggers.Add(pointerEnterEntry);

        var pointerExitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        pointerExitEntry.callback.AddListener((eventData) => OnMouseExit());
        trigger.triggers.Add(pointerExitEntry);
    }

    public virtual void Update()
    {
        displayGraphics.raycastTarget = interactable;
        var sprite = normalSprite ? normalSprite : initialSprite;
        displayGraphics.material = normalMaterial;

        // Sprite priority is override, disabled, pressed, selected, hover, then normal; a state
        // applies only if its sprite is assigned.
        if (overrideSprite)
        {
            sprite = overrideSprite;
        }
        else if ((!IsCanvasGroupInteractable() || !interactable) && disabledSprite)
        {
            sprite = disabledSprite;
        }
        else if (pressed && pressedSprite)
        {
            sprite = pressedSprite;
        }
        else if (selected && selectedSprite)
        {
            sprite = selectedSprite;
        }
        else if (hover && hoverSprite)
        {
            sprite = hoverSprite;
        }

        if (overrideMaterial)
        {
            displayGraphics.material = overrideMaterial;
        }
        else if (!IsCanvasGroupInteractable() || !interactable)
        {
            displayGraphics.material = disabledMaterial;
        }
        else if (pressed && pressedMaterial)
        {
            displayGraphics.material = pressedMaterial;
        }
        else if (selected && selectedMaterial)
        {
            displayGraphics.material = selectedMaterial;
        }
        else if (hover && highlightMaterial)
        {
            displayGraphics.material = highlightMaterial;
        }
        // Children are reassigned only when the chosen material differs from last frame's.
        if (applyToChildren && lastMaterial != displayGraphics.material)
        {
            ApplyMaterialToChildre();
        }

        lastMaterial = displayGraphics.material;
        if (displayGraphics is Image display)
        {
            display.sprite = sprite;
        }

        // Only normalColor resets the colour each frame; with it unset, the colour last written
        // stays.
        if (normalColor)
        {
            coloredDisplay.color = normalColor;
        }

        // Colour priority is override, disabled, selected, hover; there is no pressed colour.
        if (overrideColor)
        {
            coloredDisplay.color = overrideColor;
        }
        else if ((!IsCanvasGroupInteractable() || !interactable) && disabledColor)
        {
            coloredDisplay.color = disabledColor;
        }
        else if (selected && selectedColor)
        {
            coloredDisplay.color = selectedColor;
        }
        else if (hover && highlightedColor)
        {
            coloredDisplay.color = highlightedColor;
        }

        if (applyColorToChildren && coloredDisplay != null && lastColor != coloredDisplay.color)
        {
            ApplyColorToChildren();
            lastColor = coloredDisplay.color;
        }
    }
    public void ApplyMaterialToChildre()
    {
        transform.CallOnChildrenComponents<Graphic>((gpx) =>
        {
            gpx.material = displayGraphics.material;
        });
    }

    public void ApplyColorToChildren()
    {
        if (coloredDisplay == null)
        {
            return;
        }
        // Walks children of coloredDisplay's transform, which may differ from the button's own
        // transform used for materials.
        coloredDisplay.transform.CallOnChildrenComponents<Graphic>((gpx) =>
        {
            gpx.color = coloredDisplay.color;
        });
    }

    public void ClearAllClickEvents()
    {
        OnClickEvent.RemoveAllListeners();
    }

    public void SetNewOnClickEvent(Action onClicked)
    {
        OnClickEvent.RemoveAllListeners();
        AddOnClickEvent(onClicked);
    }

    public void AddOnClickEvent(Action onClicked)
    {
        // A null action is ignored rather than added.
        if (onClicked != null)
        {
            OnClickEvent.AddListener(onClicked.Invoke);
        }
    }
    bool IsCanvasGroupInteractable()
    {
        // Without a CanvasGroup the button counts as interactable.
        if (!canvasGroup)
        {
            return true;
        }
        return canvasGroup.interactable;
    }

    void OnMouseEnter()
    {
        // Keeps a repeated enter from replaying the tooltip and hover sound.
        if (hover)
        {
            return;
        }
        hover = true;

        // hover is set before this check, so a non-interactable button still tracks hover but
        // shows no tooltip and plays no sound.
        if (!interactable || !enabled)
        {
            return;
        }
        if (!string.IsNullOrEmpty(tooltip))
        {
            MainUIHandler.Instance.bottomRightTV.RequestShowToolTip(tooltip.Translation());
        }
        // No hover sound on re-entering while still pressed, e.g. with keepPressOnMouseExit.
        if (!pressed)
        {
            hoverAudio.Play(1);
        }
    }

    void OnMouseOver()
    {
        if (hover)
        {
            return;
        }
        if (!interactable)
        {
            return;
        }
        hover = true;
    }

    public void OnMouseExit()
    {
        if (!string.IsNullOrEmpty(tooltip))
        {
            // Uses hideTooltipDelay when it is set, else no delay; this runs even when the button
            // is not interactable.
            MainUIHandler.Instance.bottomRightTV.HideToolTip(tooltip.Translation(), hideTooltipDelay ? hideTooltipDelay : 0);
        }
        hover = false;
        if (!keepPressOnMouseExit)
        {
            pressed = false;
        }
    }
    protected virtual void OnMouseUp()
    {
        if (!interactable)
        {
            return;
        }

        // Releasing off the button ends the press here; released over it, the following click
        // clears pressed.
        if (!hover)
        {
            pressed = false;
        }
        // With keepPressOnMouseExit the click sound plays on a release outside; over the button the click plays it.
        if (keepPressOnMouseExit && !hover)
        {
            clickedAudio?.Play(1);
        }
    }
    protected virtual void OnMouseDown()
    {
        if (!interactable)
        {
            return;
        }
        pressed = true;
        OnPressedEvent?.Invoke();
        pressedAudio.Play(1);
    }
    protected virtual void OnMouseClick()
    {
        if (!interactable)
        {
            return;
        }
        // Listeners run before selected is set, so they still see the pre-click state, which Clock
        // uses to ignore repeat clicks.
        OnClickEvent.Invoke();
        selected = true;
        pressed = false;
        clickedAudio.Play(1);
        if (notifyParentButtonAboutClick)
        {
            // Searches from the parent so this button itself is not found; the parent still
            // applies its own interactable check and listeners.
            var parentButton = transform.parent.GetComponentInParent<UIButton>();
            if (parentButton)
            {
                parentButton.OnMouseClick();
            }
        }
        // Clearing comes after the invoke, so this click still runs the listeners.
        if (clearEventsOnClick)
        {
            ClearAllClickEvents();
        }
    }

    public void Deselect()
    {
        selected = false;
    }
    public void Select()
    {
        selected = true;
    }
    public void OnDisable()
    {
        if (hover)
        {
            // Hides any tooltip shown on hover when the button is disabled.
            OnMouseExit();
        }
        // A button that is disabled always comes back unselected.
        Deselect();
        hover = false;
        pressed = false;
    }
}
