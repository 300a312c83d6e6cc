/*
 * Toggle that also flips when dragged while pressed, along Y, X or both according to the set
 * distances. Each Update measures the pointer from a start point that follows the drag's extreme
 * and checks this frame's motion against last frame's. Once the drag passes the distance in the
 * right direction, it calls OnMouseClick itself, keeps pressed so the drag continues, and blocks
 * the click that ends the drag.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIFlipSwitch : UIToggle
{
    public OptionalFloat flipDistanceX;
    public OptionalFloat flipDistanceY;
    Vector2 startMousePosition;
    /// <summary>
    /// Opened by each press and shut after a drag flip, so the click ending a flipping drag does
    /// nothing.
    /// </summary>
    bool allowClickEvent;
    protected override void OnMouseDown()
    {
        if (!interactable)
        {
            return;
        }

        allowClickEvent = true;
        base.OnMouseDown();
        startMousePosition = MainUIHandler.Instance.MousePosition();
    }
    protected override void OnMouseClick()
    {
        pressed = false;
        if (!allowClickEvent)
        {
            return;
        }
        base.OnMouseClick();
    }

    Vector2 lastMousePosition;

    public override void Update()
    {
        base.Update();

        if (pressed)
        {
            var mousePosition = MainUIHandler.Instance.MousePosition();

            bool flippedY = false;
            if (flipDistanceY)
            {
                // The start point tracks the furthest point reached, so distance is measured from
                // there. For example, when off with a positive distance, dragging up to 100 then down
                // to 40 keeps the start at 100, a delta of 60; a negative distance swaps the extremes.
                float yPoint = on != flipDistanceY < 0 ? Mathf.Min(startMousePosition.y, mousePosition.y) : Mathf.Max(startMousePosition.y, mousePosition.y);
                startMousePosition = new Vector2(startMousePosition.x, yPoint);
                float deltaMouseY = Mathf.Abs(mousePosition.y - startMousePosition.y);
                float turningSpeedY = lastMousePosition.y - mousePosition.y;
                // The required sign follows the distance's sign and reverses while on, so the next
                // flip needs motion the other way.
                bool movingInTheRightDirectionY = turningSpeedY != 0 && Mathf.Sign(turningSpeedY) == Mathf.Sign(flipDistanceY) * (on ? -1 : 1);
                flippedY = deltaMouseY > Mathf.Abs(flipDistanceY) && movingInTheRightDirectionY;
            }

            bool flippedX = false;
            if (flipDistanceX)
            {
                float xPoint = on != flipDistanceX < 0 ? Mathf.Max(startMousePosition.x, mousePosition.x) : Mathf.Min(startMousePosition.x, mousePosition.x);
                startMousePosition = new Vector2(xPoint, startMousePosition.y);
                float deltaMouseX = Mathf.Abs(mousePosition.x - startMousePosition.x);
                // Subtraction order is the opposite of Y: with positive distances, moving right
                // flips X on while moving down flips Y on.
                float turningSpeedX = mousePosition.x - lastMousePosition.x;
                bool movingInTheRightDirectionX = turningSpeedX != 0 && Mathf.Sign(turningSpeedX) == Mathf.Sign(flipDistanceX) * (on ? -1 : 1);
                flippedX = deltaMouseX > Mathf.Abs(flipDistanceX) && movingInTheRightDirectionX;
            }

            if (flippedY || flippedX)
            {
                Debug.Log("Pull-Flipped");
                allowClickEvent = true;
                OnMouseClick();
                pressed = true;
                allowClickEvent = false;
            }
        }
        // Stored after the checks so the next frame compares against this frame's pointer.
        lastMousePosition = MainUIHandler.Instance.MousePosition();
    }
}
