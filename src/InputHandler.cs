/*
 * Handles the Escape key. During an active intro, it cuts the intro or speeds it up. Otherwise it
 * hides or shows the start screen, backs out through the map button, or leaves full-screen map
 * mode, taking the first action whose conditions hold. It also provides a wait that ends while a
 * skip input is held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputHandler : MonoBehaviour
{
    public IntroHandler introHandler;
    public StartScreenHandler startScreenHandlerHandler;
    // Start is called before the first frame update

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if (introHandler != null && introHandler.isActiveAndEnabled)
            {
                if (introHandler.currentSkipType == IntroHandler.SkipType.Cut)
                {
                    introHandler.SkipIntro();
                }
                else if (introHandler.currentSkipType == IntroHandler.SkipType.SpeedUp)
                {
                    // Speeds the game to 12.5 times normal; nothing in this handler sets it back.
                    Time.timeScale = 10f*1.25f;
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (!GameDataManager.Instance.gameOver)
                    {
                        // Escape is ignored while the end-of-day flow runs, unless the black
                        // overlay is fully transparent.
                        if (!MainUIHandler.Instance.resultScreen.endDayFlowRunning || MainUIHandler.Instance.blackOverlay.color.a == 0)
                        {
                            // When the speaker shutter is not open, the start screen is hidden and
                            // this press does nothing else.
                            if (!startScreenHandlerHandler.speakerShutter.isOpen)
                            {
                                startScreenHandlerHandler.Hide();
                                return;
                            }

                            // With game menus overlaid or during treatment, Escape acts as a map
                            // button click if both the button and the top-left menu can be used.
                            if (MainUIHandler.Instance.NumberOfOverlayGameMenus() > 0 || DeviceSelector.isInTreatment)
                            {
                                if (MainUIHandler.Instance.mapButton.interactable && !GameDataManager.Instance.gameOver && MainUIHandler.Instance.IsTopLeftMenuInteractable())
                                {
                                    MainUIHandler.Instance.MapButtonClicked();
                                    return;
                                }
                            }

                            if (!DeviceSelector.isInTreatment)
                            {
                                // Full-screen map mode is exited while the left main shutter is
                                // open or still moving.
                                if (!MainUIHandler.Instance.mainPanelShutterLeft.isClosed || !MainUIHandler.Instance.mainPanelShutterLeft.isResting)
                                {
                                    MainUIHandler.Instance.mapScreen.ExitFullScreenMapMode();
                                }
                                else if (startScreenHandlerHandler.speakerShutter.isOpen)
                                {
                                    startScreenHandlerHandler.Show();
                                }

                                else
                                {
                                    startScreenHandlerHandler.Hide();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public static IEnumerator WaitUntilSkipKey()
    {
        // Completes on any frame where the left mouse button, Space or Escape is held, not only on
        // the frame it was pressed.
        return new WaitUntil(() => Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Escape));
    }
}
