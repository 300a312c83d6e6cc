/*
 * Runs the pause or start screen. PauseHandler saves the time-paused flag and the music track on
 * pause and restores them on unpause. StartScreenHandler runs show, hide and sub-screen changes as
 * coroutines, and keeps the running one in currentTransistion. While that field is set, new
 * transitions are refused and Update keeps an input blocker active. Showing closes two shutters
 * and flips four panels in staggered order, and hiding reverses this. Exit and erase-profile
 * confirmations use their own shutters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PauseHandler
{
    bool timeWasPausedBeforeGamePause;
    AudioDataBase musicTrackBeforePause;

    public void PauseGame()
    {
        GameDataManager.Instance.gamePaused = true;

        // Saved so unpausing restores the earlier state, e.g. time that was already paused stays
        // paused.
        timeWasPausedBeforeGamePause = GameDataManager.Instance.IsTimePaused();
        musicTrackBeforePause = MusicHandler.Instance.CurrentTrack;

        GameDataManager.Instance.SetTimePaused(true);
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.startScreen, isTemp: true);
    }
    public void OnStartUnpauseTransition()
    {

    }
    public void UnPauseGame()
    {
        // After game over, gamePaused stays true even when the screen is hidden.
        if (!GameDataManager.Instance.gameOver)
        {
            GameDataManager.Instance.gamePaused = false;
        }

        GameDataManager.Instance.SetTimePaused(timeWasPausedBeforeGamePause);
        MusicHandler.Instance.PlayTrack(musicTrackBeforePause, isTemp: true);
    }
}

public class StartScreenHandler : MonoBehaviour
{
    PauseHandler pauseHandler = new PauseHandler();

    public GameObject startScreenBlocker;
    public GameObject gameInputBlockers;
    public UIButton resumeButton;
    public List<UIButton> buttons;

    public BinaryPanelFlipper subScreenFlipper;
    public SettingsScreen settingsScreen;

    public GameObject rootGameObject;
    public ScreenShutHandler mainScreenShutter;

    public BinaryPanelFlipper flipper1;
    public BinaryPanelFlipper flipper2;
    public BinaryPanelFlipper flipper3;
    public BinaryPanelFlipper flipper4;

    public ScreenShutHandler speakerShutter;

    public AudioInfo speakerShutterSound;
    public AudioSource sound;

    public ScreenShutHandler confirmExitShutter;
    public ScreenShutHandler confirmEraseProfileShutter;
    public UIButton confirmEraseProfileButton;

    /// <summary>
    /// Set while a transition runs; clearing it at the end of each flow lets the next transition
    /// start.
    /// </summary>
    YieldInstruction currentTransistion;

    MonoBehaviour currentScreen;
    void Update()
    {
        startScreenBlocker.SetActive(currentTransistion != null);
    }

    /// <summary>
    /// Shows the screen with no animation: pauses at once, closes both shutters instantly and
    /// toggles the flippers with zero duration.
    /// </summary>
    public void ShowInstant()
    {
        pauseHandler.PauseGame();
        gameInputBlockers.SetActive(false);

        currentScreen = mainScreenShutter.shutter;
        rootGameObject.SetActive(true);
        mainScreenShutter.shutter.gameObject.SetActive(true);
        currentTransistion = null;

        mainScreenShutter.SetInstant(false);
        speakerShutter.SetInstant(false);
        flipper4.Toggle(0.0f);
        flipper3.Toggle(0.0f);
        flipper2.Toggle(0.0f);
        flipper1.Toggle(0.0f);
    }

    public YieldInstruction Show()
    {
        // currentScreen is reset even when the call is refused below.
        currentScreen = mainScreenShutter.shutter;

        if (currentTransistion != null) { return null; }
        currentTransistion = StartCoroutine(DoShowFlow());
        return currentTransistion;
    }
    public YieldInstruction Hide()
    {
        if (currentTransistion != null) { return null; }
        currentTransistion = StartCoroutine(DoHideFlow());
        return currentTransistion;
    }

    IEnumerator DoShowFlow()
    {
        // Resume is disabled once the game is over.
        resumeButton.interactable = !GameDataManager.Instance.gameOver;
        rootGameObject.SetActive(true);
        mainScreenShutter.shutter.gameObject.SetActive(true);

        if (DeviceSelector.isInTreatment)
        {
            // In treatment, the screen waits for the device choice before pausing.
            yield return MainUIHandler.Instance.deviceSelector.ChooseDevice();
        }

        pauseHandler.PauseGame();
        yield return DoShowAnimation();

        gameInputBlockers.SetActive(false);
        currentTransistion = null;
    }
    IEnumerator DoHideFlow()
    {

        // When started from Hide, this runs before Hide assigns the field, so the field is still
        // null here.
        if (currentTransistion != null)
        {
            yield break;
        }
        // Game input is blocked before the hide animation and stays blocked through unpausing.
        gameInputBlockers.SetActive(true);

        pauseHandler.OnStartUnpauseTransition();
        yield return DoHideAnimation();
        pauseHandler.UnPauseGame();

        mainScreenShutter.shutter.gameObject.SetActive(false);
        rootGameObject.SetActive(false);
        currentTransistion = null;
    }

    /// <summary>
    /// Flips the panels from 4 to 1 with 0.08 s gaps, then waits until both shutters report closed,
    /// since their tweens can outlast the flips.
    /// </summary>
    IEnumerator DoShowAnimation()
    {
        MainUIHandler.Instance.CloseBookIfOpen();
        var shortWait = new WaitForSeconds(0.08f);
        AudioHandler.Instance.closeShutter.Play(1, 0.8f);
        mainScreenShutter.Close();
        sound.Play();
        speakerShutter.Close();
        yield return shortWait;
        flipper4.Toggle(0.2f);
        yield return shortWait;
        flipper3.Toggle(0.2f);
        yield return shortWait;
        flipper2.Toggle(0.2f);
        yield return shortWait;
        flipper1.Toggle(0.2f);
        AudioHandler.Instance.stamp1.Play();
        AudioHandler.Instance.stamp3.Play(0.75f);
        yield return shortWait;
        sound.Stop();

        yield return new WaitUntil(() => speakerShutter.isClosed && mainScreenShutter.isClosed);
    }

    /// <summary>
    /// Reverses the show order, flipping panels 1 to 4. HideCurrentScreen either opens the main
    /// shutter or slides the current sub-screen away, and the wait at the end needs both shutters
    /// open.
    /// </summary>
    IEnumerator DoHideAnimation()
    {
        var shortWait = new WaitForSeconds(0.08f);
        HideCurrentScreen();
        flipper1.Toggle(0.2f);
        yield return shortWait;
        flipper2.Toggle(0.2f);
        sound.Play();
        yield return shortWait;
        flipper3.Toggle(0.2f);
        yield return shortWait;
        flipper4.Toggle(0.2f);
        speakerShutter.Open();
        yield return shortWait;
        yield return shortWait;
        sound.Stop();
        speakerShutterSound.Play();
        yield return new WaitUntil(() => speakerShutter.isOpen && mainScreenShutter.isOpen);
    }

    public void DeSelectButtons()
    {
        foreach (var button in buttons)
        {
            button.Deselect();
        }
    }
    public void OnResumeButtonCLicked()
    {
        this.Hide();
    }
    public void OnExitButtonClicked()
    {
        // Closing the confirm shutter covers the menu; holding its coroutine here blocks other
        // transitions until cancel clears it.
        currentTransistion = confirmExitShutter.Close();
    }
    public void OnCancelExitClicked()
    {
        confirmExitShutter.Open();
        currentTransistion = null;
    }
    public void OnEraseProfileClicked(Action onComfirmed)
    {
        currentTransistion = confirmEraseProfileShutter.Close();
        // Appends reopening the confirm shutter, so confirming also dismisses the dialog.
        onComfirmed += () => confirmEraseProfileShutter.Open();
        confirmEraseProfileButton.SetNewOnClickEvent(onComfirmed);
        currentTransistion = null;
    }
    public void OnCanceEraseProfileClicked()
    {
        confirmEraseProfileShutter.Open();
        currentTransistion = null;
    }
    public void OnConfirmExitClicked()
    {
        Application.Quit();
    }

    /// <summary>
    /// Ignored while a transition runs or when the screen is already shown.
    /// </summary>
    public void ShowSubScreen(MonoBehaviour screen)
    {
        if (currentTransistion != null)
        {
            return;
        }
        if (screen == currentScreen)
        {
            return;
        }

        DeSelectButtons();
        currentTransistion = StartCoroutine(DoChangeSubScreenFlow(screen));
    }

    IEnumerator DoChangeSubScreenFlow(MonoBehaviour newScreen)
    {
        newScreen.gameObject.SetActive(true);
        // As first sibling, the new screen draws behind the outgoing one, which slides away over
        // it.
        newScreen.transform.SetAsFirstSibling();
        newScreen.transform.localPosition = Vector3.zero;
        yield return HideCurrentScreen(newScreen);

        // On the first change after Show, the outgoing screen is the main shutter graphic, which
        // is deactivated here once opened.
        currentScreen.gameObject.SetActive(false);
        currentScreen = newScreen;
        currentTransistion = null;
    }
    /// <summary>
    /// If the main shutter is still closed, as on the first change after Show, it is opened.
    /// Otherwise the current screen slides down to y -326 while the new one slides from y 50 to
    /// zero, both over 0.45 s.
    /// </summary>
    YieldInstruction HideCurrentScreen(MonoBehaviour newScreen = null)
    {
        AudioHandler.Instance.openShutter.Play(1, 0.75f);
        if (mainScreenShutter.isClosed)
        {
            return mainScreenShutter.Open();
        }
        else
        {
            if (newScreen != null)
            {
                newScreen.TweenLocalPosition(new Vector2(0, 50), Vector2.zero, 0.45f, curve: null);
            }
            return currentScreen.TweenLocalPosition(currentScreen.transform.localPosition, new Vector2(0, -326), 0.45f, curve: null, onComplete: () => currentScreen.gameObject.SetActive(false));
        }
    }
}
