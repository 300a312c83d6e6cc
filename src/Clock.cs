/*
 * Drives the day clock button. It shows the current day and a remaining-time number that moves
 * toward GameDataManager's time one step at a time. It colours and highlights the button by time
 * and state, and fires TimesUp once when time reaches zero. A click, allowed only while the left
 * main shutter is closed, asks whether to end the day. Yes grants research points, passes the
 * remaining time and shows the day result; no restores input, shutters and the bottom-right
 * panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Clock : MonoBehaviour
{
    public UIButton button;
    public List<Text> dayDisplays;
    public Text displayTime;

    /// <summary>
    /// Displayed value, which lags behind the rounded-up current time; LazyTimeChanger moves it one
    /// unit per step.
    /// </summary>
    int timeToDisplay;
    public ColorData warningColor;
    public ColorData blinkColor;

    bool timesUp;
    public event Action TimesUp;
    /// <summary>
    /// Handle of the running stepping coroutine, null when none; Update starts a new one only while
    /// this is null.
    /// </summary>
    Coroutine currentLazyTimeChanger = null;

    private void Awake()
    {
        SetUpButtonEvent();
    }
    void Start()
    {
        timeToDisplay = Mathf.CeilToInt(GameDataManager.Instance.currentTime);
        TimesUp += () => { GameDataManager.Instance.SetTimePaused(true); };
    }

    private void OnDisable()
    {
        // Coroutines stop when the GameObject is deactivated, so the handle is cleared to let
        // Update start a fresh one later.
        currentLazyTimeChanger = null;
    }

    public void OnTimeUnpaused()
    {
        StartCoroutine(DoBlinkText());
    }

    public IEnumerator DoBlinkText()
    {
        var wait = new WaitForSeconds(.5f);
        // Three half-second on/off cycles, three seconds in all, ending with no override colour.
        for (int i = 0; i < 3; i++)
        {
            button.overrideColor = blinkColor;
            yield return wait;
            button.overrideColor = null;
            yield return wait;
        }
    }

    void SetUpButtonEvent()
    {
        button.AddOnClickEvent(() => { StartCoroutine(OnButtonClicked()); });
    }

    IEnumerator OnButtonClicked()
    {
        // Click listeners run before UIButton marks itself selected, so the first click passes;
        // later clicks while the question is open are ignored.
        if (button.selected)
        {
            yield break;
        }

        if (!MainUIHandler.Instance.mainPanelShutterLeft.isClosed)
        {
            // Waits a frame before deselecting, because the click handler sets selected after this
            // coroutine's first step.
            yield return null;
            button.Deselect();
            yield break;
        }

        MainUIHandler.Instance.CloseBookIfOpen();
        MainUIHandler.Instance.dayOverview.Hide();
        MainUIHandler.Instance.ShowMapPanel(true);
        MainUIHandler.Instance.SetInputRegions(false, false, true);
        MainUIHandler.Instance.SetAllShutters(false, false);
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
        yield return MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
        string question = Texts.Original.doYouWantToEndTheDay.Translation();
        yield return MainUIHandler.Instance.bottomRightTV.WriteOutOneLetterAtATime(question, Priority.High, 10000, null);
        MainUIHandler.Instance.bottomRightButtonPanel.ShowSmallButtons(Texts.Original.yes.Translation(), Texts.Original.no.Translation(),
            OnYesToEndDay, OnNoToEndDay, MainUIHandler.Instance.pulsatingMaterialDeepSlow);
    }

    void OnYesToEndDay()
    {
        button.Deselect();
        // Integer division, e.g. 57.4 remaining time gives 2 research points.
        GameDataManager.Instance.AddResearchPoints((int)GameDataManager.Instance.currentTime / 20);
        // pass rest of time
        GameDataManager.Instance.PassTime(Mathf.CeilToInt(GameDataManager.Instance.currentTime));
        MainUIHandler.Instance.resultScreen.ShowEndDayResult(0);
    }

    void OnNoToEndDay()
    {
        MainUIHandler.Instance.SetInputRegions(true, true, true);
        MainUIHandler.Instance.SetAllShutters(true, true);
        button.Deselect();
        MainUIHandler.Instance.bottomRightTV.Clear(Priority.High);
        MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
    }

    public void OnNewDay()
    {
        timesUp = false;
        // Only ever turns interactable off here; nothing in this method turns it back on.
        if (button.interactable && !CanBeInterActable())
        {
            button.interactable = false;
        }
    }

    public bool CanBeInterActable() => !GameDataManager.Instance.isWallDay;

    IEnumerator LazyTimeChanger()
    {
        while (timeToDisplay != Mathf.CeilToInt(GameDataManager.Instance.currentTime))
        {
            timeToDisplay += timeToDisplay < Mathf.CeilToInt(GameDataManager.Instance.currentTime) ? 1 : -1;
            // Steps slow down near the target: 5 units away waits 0.05 s, while anything within
            // about 1.7 units waits the 0.15 s cap.
            float wait = Math.Min(0.15f, 0.25f / Mathf.Abs((timeToDisplay - GameDataManager.Instance.currentTime)));
            yield return new WaitForSeconds(wait);
        }
        currentLazyTimeChanger = null;
    }

    /// <summary>
    /// Skips the stepping animation by snapping the display straight to the rounded-up time.
    /// </summary>
    public void InstantTimeChange()
    {
        timeToDisplay = Mathf.CeilToInt(GameDataManager.Instance.currentTime);
    }

    public void Update()
    {
        foreach (var item in dayDisplays)
        {
            if (item.isActiveAndEnabled)
            {
                item.text = GameDataManager.Instance.GetCurrentDay().ToString();
            }
        }

        if (displayTime != null)
        {
            if (currentLazyTimeChanger == null && timeToDisplay != Mathf.CeilToInt(GameDataManager.Instance.currentTime))
            {
                currentLazyTimeChanger = StartCoroutine(LazyTimeChanger());
            }

            displayTime.text = "" + timeToDisplay;
            // Warning colour at 10 or less; above that, only the warning colour is removed, so
            // other override colours such as the blink remain.
            if (timeToDisplay <= 10)
            {
                button.overrideColor = warningColor;
            }
            else if (button.overrideColor == warningColor)
            {
                button.overrideColor = null;
            }
        }
        // Fires once a day. OnNewDay resets timesUp.
        if (GameDataManager.Instance.currentTime <= 0 && !timesUp)
        {
            timesUp = true;
            TimesUp();
        }

        if (GameDataManager.Instance.currentTime != 0 && button.interactable && !button.selected)
        {
            // Blinks the highlight material every other second when under 10 time remains, or
            // under 50 with no patient available to visit; the return skips the material choice
            // below.
            if (GameDataManager.Instance.currentTime < 10 || ((GameDataManager.Instance.currentTime >= 10 && GameDataManager.Instance.currentTime < 50)
                && GameDataManager.Instance.PatientStats.Count(p => p.AvailableForVisit) == 0))
            {
                button.overrideMaterial = ((int)Time.time) % 2 == 0 ? MainUIHandler.Instance.highlightedMaterial : null;
                return;
            }
        }

        // Past the blink, the button pulses only while time runs above zero, the pendulum cooldown
        // is off and the book is closed.
        if (DeviceT_Pendulum.timeStoppedInfo.isOnCooldown)
        {
            button.overrideMaterial = null;
        }
        else if (MainUIHandler.Instance.bookOfLunacy.gameObject.activeInHierarchy)
        {
            button.overrideMaterial = null;
        }
        else if (!GameDataManager.Instance.IsTimePaused(false) && GameDataManager.Instance.currentTime > 0)
        {
            button.overrideMaterial = MainUIHandler.Instance.pulsatingMaterial;
        }
        else
        {
            button.overrideMaterial = null;
        }


    }
}
