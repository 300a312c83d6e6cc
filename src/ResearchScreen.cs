/*
 * Slides a panel of research tabs down into view and back up, and scrolls its content with a
 * slider. Show and Hide tween the local position between the rest position and a point 360 units
 * above it. They append their own callbacks to the caller's, so the caller's action runs first,
 * then input is restored and currentTween is cleared. Other code polls currentTween to learn when
 * a slide has finished. DeselectCards and ResetupAllCards pass the call to every tab in the panels
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResearchScreen : MonoBehaviour
{
    public Slider slider;
    public RectTransform scrollContainer;
    /// <summary>
    /// Captured in Awake, before any tween moves the transform, so every Show and Hide measures
    /// from the position the panel had in the scene.
    /// </summary>
    Vector3 localStartPosition;

    public AnimationCurve openingMovement;

    [SerializeField] List<ResearchTab> panels;
    public DeviceData currentlyInspectedDevice;

    /// <summary>
    /// Non-null only while a Show or Hide tween runs; the last completion callback sets it back to
    /// null.
    /// </summary>
    public Coroutine currentTween;

    void Awake()
    {
        localStartPosition = transform.localPosition;
    }

    void OnEnable()
    {
        int day = GameDataManager.Instance.GetCurrentDay();

        // Each time the screen is enabled on days 3 to 5 while no Special device is unlocked, the
        // scroll resets to 0.15 of the range.
        bool specialsNotUnlockedYet = GameDataManager.Instance.DeviceInfo
            .Count(d => d.unlocked && d.data.type == DeviceData.DeviceType.Special) == 0;
        if (day >= 3 && day <= 5 && specialsNotUnlockedYet)
        {
            slider.value = 0.15f;
        }
    }

    public void Update()
    {
        // The wheel scrolls only while the mouse x position is below 100. The axis value is
        // subtracted, so a positive wheel value moves the slider toward 0.
        if (Input.GetAxis("Mouse ScrollWheel") != 0 &&
            MainUIHandler.Instance.MousePosition().x < 100)
        {
            slider.value -= Input.GetAxis("Mouse ScrollWheel");
        }

        // Scroll offset is (content height − 282) × slider, truncated to int: a height of 1000 and
        // a slider of 0.5 give 359. A slider of 0 leaves the content at its start.
        int localYposition = (int)((scrollContainer.rect.height - 282) * slider.value);
        scrollContainer.SetLocalYPossition(localYposition);
    }

    public void Show(System.Action onShown)
    {
        currentlyInspectedDevice = null;

        MainUIHandler.Instance.SetInputRegions(false, true, false);
        // Added after the caller's delegate, so the caller's action runs before input regions are
        // reset to their defaults. If onShown is null, only these two lambdas run.
        onShown += () => MainUIHandler.Instance.SetInputRegions();
        onShown += () => currentTween = null;

        // startpos + 360 feels arbitrary. But it's just big enough to be outside the monitorcase, and keep alignment with origin
        gameObject.SetActive(true);
        // Slides down from 360 units above the rest position to the rest position over 0.6
        // seconds.
        currentTween = this.TweenLocalPosition(localStartPosition + new Vector3(0, 360, 0), localStartPosition, 0.6f, 0f, true, openingMovement,
            onComplete: onShown);

        AudioHandler.Instance.openShutter.Play();
    }

    public void Hide(System.Action onHidden = null)
    {
        currentlyInspectedDevice = null;

        MainUIHandler.Instance.DeactivateInput();
        DeselectCards();
        // Callbacks run in this order: input back on, panel deactivated, radiophone panel closed
        // if on location, then currentTween cleared.
        onHidden += MainUIHandler.Instance.ActivateInput;
        onHidden += () => gameObject.SetActive(false);
        onHidden += HideRadioPhoneIfWithPatient;
        onHidden += () => currentTween = null;

        // startpos + 360 feels arbitrary. But it's just big enough to be outside the monitorcase, and keep alignment with origin
        currentTween = this.TweenLocalPosition(localStartPosition, localStartPosition + new Vector3(0, 360, 0), 0.6f, 0f, true, openingMovement,
            onComplete: onHidden);

        AudioHandler.Instance.closeShutter.Play();
    }

    void HideRadioPhoneIfWithPatient()
    {
        if (MainUIHandler.isOnLocation)
        {
            MainUIHandler.Instance.ShowRadiophonePanel(false);
        }
    }

    /// <summary>
    /// Card selection is cleared in every tab, on the bottom-right TV and in the device selector.
    /// The bottom-right buttons are cleared only when clearBottomRightButton is true.
    /// </summary>
    public void DeselectCards(bool clearBottomRightButton = true)
    {
        panels.Map(p => p.DeselectCards(clearBottomRightButton));

        if (clearBottomRightButton)
        {
            MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
        }
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.High);
        MainUIHandler.Instance.deviceSelector.DeselectCard();
    }

    public void ResetupAllCards()
    {
        panels.Map(p => p.ResetupAllCards());
    }
}
