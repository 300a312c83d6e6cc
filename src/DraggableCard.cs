/*
 * Makes a device card draggable while the research screen is open or treatment runs, but not
 * during the research screen's tween. In treatment, picking a card up detaches the current device,
 * and dropping it right of x = -170 attaches it. Out of treatment, the drop position decides
 * whether the card is equipped or unequipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(DeviceCard))]
public class DraggableCard : Draggable
{
    DeviceCard card;
    Transform realParent;
    Vector2 startPos;
    public AudioInfo onDragStartedAudio;
    public AudioInfo onDragEndedAudio;
    public AudioInfo attachToMainBoardAudio;
    public AudioInfo onClickNoDrag;

    void Awake()
    {
        card = GetComponent<DeviceCard>();
    }

    protected override void Start()
    {
        base.Start();
        realParent = transform.parent;
        startPos = transform.localPosition;
    }

    /// <summary>
    /// In treatment a press starts a drag and moves the card at once.
    /// </summary>
    public void OnMouseDown()
    {
        if (DeviceSelector.isInTreatment)
        {
            OnDragStarted();
            OnDrag();
        }
    }

    PointerEventData _lastPointerData;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _lastPointerData = eventData;
        OnDragStarted();
    }

    public override void OnDragStarted()
    {
        if (!CanDrag()) return;
        
        // A second drag does not start while any Draggable is held.
        if (isDragging)
        {
            return;
        }
        base.OnDragStarted();
        // Picking a card up during treatment removes the attached device first.
        if (DeviceSelector.isInTreatment && MainUIHandler.Instance.deviceSelector.currentDevice)
        {
            MainUIHandler.Instance.deviceSelector.ChooseDevice(null);
        }
        onDragStartedAudio.Play(1, 1);
    }

    public override void OnDrag()
    {
        // Once dragging is no longer allowed, an active drag is ended.
        if (!CanDrag())
        {
            if (isDragging)
            {
                OnDragEnded();
            }

            return;
        }

        MainUIHandler.Instance.SendToFront(transform);
        base.OnDrag();
    }

    public override void OnDragEnded()
    {
        // While the research screen tweens, the drop is ignored, but the drag still ends.
        if (MainUIHandler.Instance.researchScreen.currentTween != null)
        {
            isDragging = null;
            return;
        }
        _lastPointerData = null;
        // Nothing is held when the drag never started, so this counts as a click.
        if (!isDragging)
        {
            onClickNoDrag.Play(1, 1);
            base.OnDragEnded();
        }
        else
        {
            onDragEndedAudio.Play(1, 1);
            base.OnDragEnded();
            transform.SetParent(realParent);
            Vector2 pos = MainUIHandler.Instance.MousePosition();
            
            if (DeviceSelector.isInTreatment)
            {
                // Only a drop right of x = -170 attaches the card's device.
                if (pos.x > -170)
                {
                    attachToMainBoardAudio.Play(1, 1);
                    MainUIHandler.Instance.deviceSelector.ChooseDevice(card.data);
                }
            }
            else 
            {
                bool wasEquipped = card.IsEquipped();
                // An equipped card dropped right of -170 with the research screen open is
                // unequipped, and any other drop puts it back in the load-out and clicks it. An
                // unequipped card is equipped only when dropped left of -180, so between -180 and
                // -170 nothing happens.
                if (wasEquipped && pos.x > -170 && MainUIHandler.Instance.researchScreen.isActiveAndEnabled)
                {
                    card.Unequip();
                }
                else if (wasEquipped)
                {
                    card.PlaceCardInLoadOutRelativeToCurrentPosition(true);
                    card.OnClicked();
                }
                else if (!wasEquipped && pos.x <-180)
                {
                    card.Equip(true);
                }
            }
            // Cards not held by a socket return to where they started.
            if (!currentSocket)
                transform.localPosition = startPos;
        }
    }

    bool CanDrag()
    {
        return enabled && (MainUIHandler.Instance.researchScreen.isActiveAndEnabled || DeviceSelector.isInTreatment) && MainUIHandler.Instance.researchScreen.currentTween == null;
    }
}
