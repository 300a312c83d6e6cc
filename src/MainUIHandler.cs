/*
 * Drives the game's whole screen from one singleton component. It draws a software cursor mapped
 * onto a 640x360 canvas, fades and shakes the screen, opens and closes shutters, and blocks input
 * regions with overlay objects. It also runs the coroutine flows for events, travel, patient
 * visits, treatment, examination, experimentation and the start of each day. Most public
 * Start/Leave methods only start a matching Do...Flow coroutine. Those flows share the static
 * flags isOnLocation, isInExamination and isExperimenting, plus DeviceSelector.isInTreatment, and
 * later steps branch on them. ShowEvent chains itself through button callbacks until a null or
 * consequence-only event ends the chain. That ending path then decides whether to leave the
 * patient, end the day or refresh the map markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MainUIHandler : MonoBehaviour
{
    /// <summary>
    /// Static flags shared by all flows and by other scripts; Awake resets all three because static
    /// fields keep their values across scene loads. The event, map-button and leave flows branch on
    /// them, so each Start/Leave flow must set and clear its own flag.
    /// </summary>
    public static bool isOnLocation = false;
    public static bool isInExamination;
    public static bool isExperimenting;
    public Font normalTextFont;
    public Font highRessTextFont;
    /// <summary>
    /// Backing field for Instance; Awake assigns it, and the getter falls back to a scene search
    /// while it is null or destroyed.
    /// </summary>
    static MainUIHandler instance;
    public Canvas renderCanvas;
    public CanvasScaler renderCanvasScaler;
    public Texts localizedTexts;
    public Image blackOverlay;
    public ColorData black;
    public Sprite cursorNormal;
    public Material normalUIMaterial;
    public Material highlightedMaterial;
    public Material extraHighlightedMaterial;
    public Material downlightedMaterial;
    public Material pulsatingMaterial;
    public Material pulsatingMaterialDeepSlow;
    public Material grayscaleMaterial;
    public EventHandler eventHandler;
    
    /// <summary>
    /// While one of these overlay objects is active, it blocks clicks on its screen region.
    /// SetInputRegions turns them on and off as the inverse of the region flags, and
    /// IsInputRegionsActive reads them back.
    /// </summary>
    [SerializeField] public GameObject leftUpperOverlay;
    [SerializeField] public GameObject leftLowerOverlay;
    [SerializeField]
    GameObject leftOverlay;
    [SerializeField]
    GameObject midOverlay;
    [SerializeField]
    GameObject rightOverlay;
    [SerializeField]
    GameObject grayButtonOverlay;
    
    public Sprite transparentSprite;
    
    public Image outerFrame;
    public Image combinedFrame;
    
    [SerializeField]
    private Transform back;
    [SerializeField]
    private Transform mid;
    [SerializeField]
    private Transform front;
    
    public UIButton mapButton;
    public UIButton bookButton;
    public UIButton dayButton;


    /// <summary>
    /// Map button sprites swapped by SetMapButtonSprite: the normal pair while the button opens the
    /// map, the X pair while it closes a panel or stops a treatment.
    /// </summary>
    [SerializeField] private Sprite normalMapSpriteUp;
    [SerializeField] private Sprite normalMapSpriteDown;
    [SerializeField] private Sprite xMapSpriteUp;
    [SerializeField] private Sprite xMapSpriteDown;

    /// <summary>
    /// shutters
    /// </summary>
    public ScreenShutHandler screenShutter;
    /// <summary>
    /// Left and right controls shutters are always moved together through SetControlsShutter.
    /// </summary>
    public ScreenShutHandler controlsShutterLeft;
    public ScreenShutHandler controlsShutterRight;
    public ScreenShutHandler deviceCardsShutter;
    public ScreenShutHandler mapShutter;
    public ScreenShutHandler mainPanelShutterLeft;
    public ScreenShutHandler mainPanelShutterRight;
    
    /// <summary>
    /// Its mainScreenShutter state decides whether the book may open; see OnBookButtonClicked.
    /// </summary>
    public StartScreenHandler startScreenHandlerHandler;

    [SerializeField]
    private Image locationIllustrationDisplay;
    public Text topRightLabel;
    public TopRightTV topRightTV;
    public PatientMonitor patientMonitor;
    public Transform patientContainer;

    [SerializeField]
    public TextMonitor bottomRightTV;

    public RadiophonePanel radiophonePanel;
    public Mouth radiophoneMouth;

    public Text dreamText;
    public Material dreamMaterial;

    public FaxHandler faxHandler;

    public CoffeeMachine coffeeMachine;
    [Header("MAP")]
    public MapScreenNew mapScreen;
    public BookController bookOfLunacy;
    public ResearchScreen researchScreen;
    public DayOverview dayOverview;
    public DeviceSelector deviceSelector;
    public ResultScreen resultScreen;
    public SymptomPointsBar symptomPointsBar;
    public MidRightSlimPanel midRightSlimPanel;
    public GameObject examinationPanel;
    public GameObject experimentationPanel;
    public OutroHandler outroHandler;

    /// <summary>
    /// Hosts every bottom-right button layout (single, two small, three, cost); most flows call
    /// ShowNothing on it before changing state.
    /// </summary>
    public BottomRightButtonPanel bottomRightButtonPanel;
    public Clock clock;

    public AlarmHandler alarmHandler;

    public Image cursor;
    /// <summary>
    /// Canvas-space position that SetCursor mapped from the mouse last frame; relative movement
    /// adds the difference between this and the new mapped position.
    /// </summary>
    Vector2 prevMousePos;

    public RawImage gameDisplay;

    /// <summary>
    /// Evaluated in SetButtonsAfterPatientEvent; it enables the mind scan button and picks its
    /// working or broken label.
    /// </summary>
    [Header("mind scan is working")] public Requirement mindScanIsWorking;

    /// <summary>
    /// Game time at which the current treatment began, recorded in DoStartTreatmentFlow after the
    /// opening pause.
    /// </summary>
    private float gametimeOfStartedTreatment;
    
    /// <summary>
    /// Lazy singleton accessor: Unity's overloaded bool test treats a destroyed object as false, so
    /// a stale reference also triggers a new FindObjectOfType search.
    /// </summary>
    public static MainUIHandler Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<MainUIHandler>();
            }

            return instance;
        }
        set { instance = value; }
    }

    /// <summary>
    /// Reapplies the cursor lock and swaps in the normal cursor sprite once all Awake calls have
    /// run.
    /// </summary>
    void Start()
    {
        LockCursorIfNotEditor();
        SetNormalCursor();
    }


    /// <summary>
    /// Logs an increasing counter once per second until the coroutine is stopped.
    /// </summary>
    IEnumerator TestRoutine()
    {
        int i = 0;
        while (true)
        {
            Debug.Log("i: " + ++i);
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Resets the static state, prepares the canvas and places the cursor before the first Update.
    /// </summary>
    void Awake()
    {
        LockCursorIfNotEditor();

        isOnLocation = false;
        isInExamination = false;
        isExperimenting = false;
        renderCanvas.gameObject.SetActive(true);
        // Camera.main must exist here; the black background fills the letterbox margins around the
        // fixed 640x360 canvas.
        Camera.main.backgroundColor = Color.black;
        Application.targetFrameRate = 120;

        // Assigned before SetUpCanvasScale and SetCursor, so other scripts reading Instance during
        // their own Awake get this object without a scene search.
        Instance = this;

        Cursor.visible = false;

        // Must come before SetCursor, which reads the scale factor to map the mouse into canvas
        // space.
        SetUpCanvasScale();

        // First call uses absolute placement so the drawn cursor starts exactly under the mouse,
        // giving Update's relative steps a correct starting point.
        SetCursor(false);
    }

    /// <summary>
    /// Chooses the largest whole-number scale at which 640x360 fits the screen; integer division
    /// floors each axis. For example, 1920x1080 gives min(3, 3) = 3, and 1600x900 gives min(2, 2) =
    /// 2, leaving margins.
    /// </summary>
    void SetUpCanvasScale()
    {
        int scale = Mathf.Min(Screen.width / 640, Screen.height / 360);
        renderCanvasScaler.scaleFactor = scale;
    }

    /// <summary>
    /// Confines the system cursor to the window and hides it; only the cursor Image is visible.
    /// SetCursor calls this every frame, so the lock is restored even after the window loses focus.
    /// </summary>
    void LockCursorIfNotEditor()
    {        
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;
    }

    /// <summary>
    /// Runs every frame in relative mode; outside the editor the drawn cursor follows mouse motion
    /// rather than its absolute position.
    /// </summary>
    void Update()
    {
        SetCursor(true);
    }

    /// <summary>
    /// Maps the mouse from screen pixels into canvas space, then moves the drawn cursor there
    /// (absolute) or by the change since last frame (relative). Both modes store the mapped
    /// position in prevMousePos for the next delta.
    /// </summary>
    private void SetCursor(bool useRelativeMovement)
    {
        LockCursorIfNotEditor();
        
        this.cursor.SetNativeSize();
        // topLeftOffset is the margin between the screen edge and the centred 640*scale by
        // 360*scale area. At 2000x1080 with scale 3 it is (1000-960, 540-540) = (40, 0). A mouse
        // at x = 40 then maps to 0 before ScreenToWorldPoint.
        int scale = Mathf.RoundToInt(renderCanvasScaler.scaleFactor);
        Vector3 topLeftOffset = new Vector3((Screen.width / 2 - scale * 320), (Screen.height / 2 - scale * 180));
        Vector2 cursorPos =
            Camera.main.ScreenToWorldPoint((Input.mousePosition - topLeftOffset) * 1f / scale);

        // The mapped positions of the screen's top-right and bottom-left corners. When the mouse
        // sits on or past a window edge, the matching axis snaps to them so the cursor can still
        // reach the border.
        Vector2 topRightCursor = Camera.main.ScreenToWorldPoint((new Vector3(Screen.width, Screen.height) - topLeftOffset) * 1f / scale);
        Vector2 bottomLeftBorderCornerCursor = Camera.main.ScreenToWorldPoint(Vector3.zero - topLeftOffset * 1f / scale);
        if (Input.mousePosition.x <= 0)
        {
            cursorPos =
                new Vector2(bottomLeftBorderCornerCursor.x, cursorPos.y);
        }
        else if (Input.mousePosition.x >= Screen.width)
        {
            cursorPos =
                new Vector2(topRightCursor.x, cursorPos.y);
        }

        if (Input.mousePosition.y <= 0)
        {
            cursorPos =
                new Vector2(cursorPos.x, bottomLeftBorderCornerCursor.y);
        }
        else if (Input.mousePosition.y >= Screen.height)
        {
            cursorPos =
                new Vector2(cursorPos.x, topRightCursor.y);
        }

        // Absolute placement on the first call from Awake and always in the editor; otherwise the
        // mapped delta is added to the current cursor position.
        if (!useRelativeMovement || Application.isEditor)
        {
            this.cursor.transform.position = cursorPos;
        }
        else
        {
            Vector2 posChange = cursorPos - prevMousePos;
            this.cursor.transform.position =
                (Vector2) this.cursor.transform.position + posChange;
            // Clamps to the half-extents of the 640x360 canvas, so the drawn cursor never leaves
            // the play area even if deltas keep accumulating.
            Vector2 clampedPos = new Vector2(Mathf.Clamp(this.cursor.transform.position.x, -320, 320),
                Mathf.Clamp(this.cursor.transform.position.y, -180, 180));
            this.cursor.transform.position = clampedPos;
        }
        // Stores the mapped mouse position, not the clamped cursor position, so the next delta
        // reflects only real mouse motion.
        prevMousePos = cursorPos;
    }

    /// <summary>
    /// Lowers the overlay alpha linearly from its current value towards zero as the tween value p
    /// rises. With StartAlpha 0.6, p = 0.5 gives 0.6 - 0.3 = 0.3. The current alpha is also passed
    /// as the tween's second argument.
    /// </summary>
    public YieldInstruction FadeToGame()
    {
        float StartAlpha = blackOverlay.color.a;
        return this.Tween(
            p =>
            {
                SetOverlayColor(StartAlpha - p * StartAlpha);
            }, StartAlpha);
    }

    /// <summary>
    /// Passes SetOverlayColor straight to the tween, so the tween value itself becomes the overlay
    /// alpha.
    /// </summary>
    public YieldInstruction FadeToBack()
    {
        return this.Tween(SetOverlayColor, 1);
    }

    /// <summary>
    /// Runs the blink coroutine on the button itself, so it stops when the button's object is
    /// disabled or destroyed. The effect count of 9999999 makes it repeat until whenToStop returns
    /// true.
    /// </summary>
    public YieldInstruction DrawAttentionToButtonWithBlink(UIButton button, int numberOfBlinksPerEfect = 2,
        Func<bool> whenToStop = null, float startdelay = 0f, float blinkDuration = 0.2f,
        float delayBetweenEffects = 3f)
    {
        return button.StartCoroutine(DoAttentionBlinkOnButton(button, numberOfBlinksPerEfect, 9999999, startdelay, blinkDuration, delayBetweenEffects, whenToStop));
    }
    
    /// <summary>
    /// Runs on this handler with no stop condition; it ends after numberOfEffects effects, or when
    /// the button is destroyed or inactive at the next blink.
    /// </summary>
    public YieldInstruction DrawAttentionToButtonWithBlink(UIButton button, int numberOfBlinksPerEfect = 2,
        int numberOfEffects = 1, float startdelay = 0f, float blinkDuration = 0.2f,
        float delayBetweenEffects = 3f)
    {
        return this.StartCoroutine(DoAttentionBlinkOnButton(button, numberOfBlinksPerEfect, numberOfEffects, startdelay, blinkDuration, delayBetweenEffects, null));
    }

    /// <summary>
    /// Combines a finite effect count with an optional stop condition; the coroutine runs on this
    /// handler.
    /// </summary>
    public YieldInstruction DrawAttentionToButtonWithBlinkHybrid(UIButton button, int numberOfBlinksPerEfect = 2,
        int numberOfEffects = 1, Func<bool> whenToStop = null, float startdelay = 0f, float blinkDuration = 0.2f,
        float delayBetweenEffects = 3f)
    {
        return this.StartCoroutine(DoAttentionBlinkOnButton(button, numberOfBlinksPerEfect, numberOfEffects, startdelay, blinkDuration, delayBetweenEffects, whenToStop));
    }

    /// <summary>
    /// Each effect first waits (startdelay before the first, delayBetweenEffects before later
    /// ones). It then flashes the button numberOfBlinksPerEfect times with the extra-highlighted
    /// material. With 2 blinks, one effect lasts 4 waits of about 0.167 s, roughly 0.67 s.
    /// </summary>
    IEnumerator DoAttentionBlinkOnButton(UIButton button, int numberOfBlinksPerEfect = 2,
        int numberOfEffects = 9999999, float startdelay = 0f, float blinkDuration = 0.2f,
        float delayBetweenEffects = 3f, Func<bool> whenToStop = null)
    {
        WaitForSeconds shortWait = new WaitForSeconds(0.16666f);
        
        for (int j = 0; j < numberOfEffects; j++)
        {
            if (j > 0)
            {
                yield return new WaitForSeconds(delayBetweenEffects);
            }
            else
            {
                yield return new WaitForSeconds(startdelay);
            }

            for (int i = 0; i < numberOfBlinksPerEfect; i++)
            {
                // Checked before every blink, so a stop condition or a deactivated button ends the
                // coroutine without leaving the highlight material on.
                if ((whenToStop != null && whenToStop.Invoke()) || button == null || !button.isActiveAndEnabled)
                {
                    yield break;
                }
                else
                {
                    button.overrideMaterial =extraHighlightedMaterial;
                    yield return shortWait;
                    // Setting overrideMaterial to null returns the button to its own material for
                    // the dark half of the blink.
                    button.overrideMaterial = null;
                    yield return shortWait;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the coroutine handle so the permanent shaker can pause its own offsets while the short
    /// shake runs.
    /// </summary>
    public void ShakeScreen()
    {
        shortScreenShaker = StartCoroutine(DoScreenSkake());
    }

    /// <summary>
    /// Non-null only while DoScreenSkake runs; DoScreenSkakePermanently checks it to avoid fighting
    /// over transform.localPosition.
    /// </summary>
    private Coroutine shortScreenShaker;
    /// <summary>
    /// Shakes about one second in 0.1 s steps with a shrinking amplitude of min(20/(i+1), 10): 10,
    /// 10, 6.7, 5, 4 ... down to 2 at i = 9. Offsets are cast to int so the canvas stays on whole
    /// pixels, and the position is reset at the end.
    /// </summary>
    IEnumerator DoScreenSkake()
    {
        float frameDuration = 0.1f;
        WaitForSeconds wait = new WaitForSeconds(frameDuration);
        float effectDuration = 1f;
        for (int i = 0; i < effectDuration/frameDuration; i++)
        {
            float maxOffsetDist = 10f;
            float actualOffsetDist = Mathf.Min((1f/(i+1f)*20f), maxOffsetDist);
            
            transform.localPosition = new Vector3((int)(actualOffsetDist * UnityEngine.Random.Range(-1f, 1f)), (int)(actualOffsetDist * UnityEngine.Random.Range(-1f, 1f)));
            yield return wait;
        }
        transform.localPosition = Vector3.zero;
        shortScreenShaker = null;
    }
    
    
    /// <summary>
    /// Handle of the endless shake; SetScreenPermanentlyShaking replaces or stops it.
    /// </summary>
    private Coroutine permanentScreenShaker;
    /// <summary>
    /// Always stops any running permanent shake and recentres the screen first. An amplitude of 0
    /// therefore only stops the shake, and any other value starts a new one with that amplitude.
    /// </summary>
    public void SetScreenPermanentlyShaking(int amplitude)
    {
        if (permanentScreenShaker != null)
        {
            StopCoroutine(permanentScreenShaker);
            permanentScreenShaker = null;
            transform.localPosition = Vector3.zero;
        }

        if (amplitude != 0)
        {
            permanentScreenShaker = StartCoroutine(DoScreenSkakePermanently(amplitude));
        }
    }

    /// <summary>
    /// Every 0.1 s it offsets each axis by amplitude times -1, 0 or 1, because the integer
    /// Random.Range excludes its upper bound of 2. With amplitude 2 the offsets are -2, 0 or 2. It
    /// skips moving while a short shake owns the position.
    /// </summary>
    IEnumerator DoScreenSkakePermanently(int amplitude)
    {
        float frameDuration = 0.1f;
        WaitForSeconds wait = new WaitForSeconds(frameDuration);
        while (true)
        {
            if (shortScreenShaker == null)
            {
                transform.localPosition = new Vector3(amplitude * UnityEngine.Random.Range(-1, 2),
                    amplitude * UnityEngine.Random.Range(-1, 2));
            }

            yield return wait;
        }
    }
    
    /// <summary>
    /// Keeps the RGB of the black colour data and replaces only alpha; FadeToGame and FadeToBack
    /// drive it every tween step.
    /// </summary>
    public void SetOverlayColor(float alpha)
    {
        Color col = black;
        blackOverlay.color = new Color(col.r, col.g, col.b, alpha);
    }

    public void SetNormalCursor()
    {
        SetCursor(cursorNormal);
    }

    /// <summary>
    /// Native size keeps the sprite at its pixel size on the integer-scaled canvas.
    /// </summary>
    public void SetCursor(Sprite texture)
    {
        Cursor.visible = false;
        cursor.sprite = texture;
        cursor.SetNativeSize();
    }

    /// <summary>
    /// Disables only the Image; SetCursor keeps updating the position, so re-enabling shows the
    /// cursor at the current spot.
    /// </summary>
    public void SetCursorActive(bool active)
    {
        cursor.enabled = active;
    }

    /// <summary>
    /// Returns the drawn cursor's world position, which includes relative movement and clamping,
    /// rather than Input.mousePosition.
    /// </summary>
    public Vector2 MousePosition()
    {
        return cursor.transform.position;
    }


    /// <summary>
    /// Shows a pulsing big button and waits for its callback to set the captured flag. Afterwards
    /// it either keeps the button visible but disabled, or clears the panel.
    /// </summary>
    public IEnumerator WaitForButtonClicked(string buttonTitle, bool showButtonAfterClick = false)
    {
        bool buttonClicked = false;
        ShowBottomRightBigButton(true, buttonTitle, () => { buttonClicked = true; });
        yield return new WaitUntil(() => buttonClicked);

        if (showButtonAfterClick)
        {
            bottomRightButtonPanel.DisableBigButton();
        }
        else
        {
            bottomRightButtonPanel.ShowNothing();
        }
    }

    /// <summary>
    /// Moves both halves together and returns only the right shutter's coroutine, so yielding on
    /// the result waits for that half.
    /// </summary>
    public Coroutine SetControlsShutter(bool open)
    {
        if (open)
        {
            controlsShutterLeft.Open();
            return controlsShutterRight.Open();
        }
        controlsShutterLeft.Close();
        return controlsShutterRight.Close();
    }

    /// <summary>
    /// Sets each shutter to the given state; only the map shutter's coroutine is returned for
    /// waiting.
    /// </summary>
    public Coroutine SetAllShutters(bool infoScreen, bool controlScreen, bool deviceCard, bool map)
    {
        screenShutter.Set(infoScreen);
        SetControlsShutter(controlScreen);
        deviceCardsShutter.Set(deviceCard);
        return mapShutter.Set(map);
    }

    /// <summary>
    /// With open and showMap, only the map and device cards open and the controls and info screen
    /// stay as they were. With open alone, the map closes while the controls, info screen and
    /// device cards open. With open false, everything but the map closes, and the map follows
    /// showMap. The returned 0.4 s wait is fixed and not tied to any shutter.
    /// </summary>
    public YieldInstruction SetAllShutters(bool open, bool showMap = false)
    {
        if (open)
        {
            if (showMap)
            {
                mapShutter.Open();
            }
            else
            {
                mapShutter.Close();
                SetControlsShutter(true);
                screenShutter.Open();
            }
            deviceCardsShutter.Open();
            return new WaitForSeconds(0.4f);
        }

        SetControlsShutter(false);
        screenShutter.Close();

        if (showMap)
        {
            mapShutter.Open();
        }
        else
        {
            mapShutter.Close();
        }
        deviceCardsShutter.Close();
        return new WaitForSeconds(0.4f);
    }

    /// <summary>
    /// The top-left menu is usable only while the left blocking overlay is inactive.
    /// </summary>
    public bool IsTopLeftMenuInteractable()
    {
        return !leftOverlay.activeInHierarchy;
    }
    
    /// <summary>
    /// A true flag enables a region by deactivating its overlay. The clock button is updated only
    /// away from a location, where it needs the left region enabled and the clock's own permission.
    /// </summary>
    public void SetInputRegions(bool left = true, bool mid = true, bool right = true)
    {
        leftOverlay.SetActive(!left);
        midOverlay.SetActive(!mid);
        rightOverlay.SetActive(!right);
        grayButtonOverlay.SetActive(!left);
        
        if(!isOnLocation) clock.button.interactable = left && clock.CanBeInterActable();
    }

    /// <summary>
    /// Only the regions passed as true are checked. The result is false if any checked overlay is
    /// active in the hierarchy, so calling with all three false always returns true.
    /// </summary>
    public bool IsInputRegionsActive(bool left = true, bool mid = true, bool right = true)
    {
        if (left && leftOverlay.activeInHierarchy)
        {
            return false;
        }
        if (mid && midOverlay.activeInHierarchy)
        {
            return false;
        }
        if (right && rightOverlay.activeInHierarchy)
        {
            return false;
        }
        return true;
    }
    
    public void ActivateInput()
    {
        SetInputRegions(true, true, true);
    }


    public void DeactivateInput()
    {
        SetInputRegions(false, false, false);
    }


    /// <summary>
    /// Starts the event flow on this handler; button callbacks call it again to continue a chain.
    /// </summary>
    public YieldInstruction ShowEvent(EventData data, Action onEventChainEnded = null)
    {
        return StartCoroutine(DoShowEventFlow(data, onEventChainEnded));
    }

    /// <summary>
    /// Shows one event and offers buttons that continue the chain through ShowEvent. A null event,
    /// a consequence-only event or a coffee-machine event ends the step without text and, at a
    /// chain's end, decides what the game does next.
    /// </summary>
    private IEnumerator DoShowEventFlow(EventData data, Action onEventChainEnded = null)
    {
        //wait while gamePaused. Its for events befor treatment 
        if (GameDataManager.Instance.gamePaused)
        {
            yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);
        }
        
        // data is compared to null first, so the speaker checks run only on a real event.
        if (data == null || data.content == EventData.Content.JustConsequences || (data.speaker.type == EventSpeaker.Type.CoffeeMachine))
        {
            if (data != null)
            {
                if (data.speaker.type == EventSpeaker.Type.CoffeeMachine)
                {
                    // The coffee machine has its own animation instead of text; input stays off
                    // until the chain end re-enables it.
                    Instance.DeactivateInput();
                    yield return radiophonePanel.Show(true);
                    yield return coffeeMachine.Show();
                }

                data.MarkSeenByPlayer();
                data.ApplyConsequence();
                // Consequence-only events still advance the chain: a picked follow-up is shown
                // with the same end callback, and this step stops.
                EventData nextEvent = data.PickNextOrNull();
                if (nextEvent != null)
                {
                    ShowEvent(nextEvent, onEventChainEnded);
                    yield break;
                }

                // Real events that end the chain add input re-activation. A null event needs no
                // such step, because the button that sent it already ran
                // ActivateInputIfAnyTimeLeft.
                onEventChainEnded += ActivateInputIfAnyTimeLeft;
            }

            // Only a fax that is shown and not moving is removed, so a fax still animating in or
            // out is left alone.
            if (faxHandler.IsFaxPaperOnScreenAndNotMoving)
            {
                yield return faxHandler.RemoveFax(true);
            }

            MusicHandler.Instance.FallBack();

            if (isExperimenting)
            {
                //IMPORTANT: do nothing. The experimentation device is handling the ending of the experiment
            }
            else
            {
                // The caller's callback runs before the checks below, so it can change the time,
                // the patient or the location flag they read.
                onEventChainEnded?.Invoke();
                // A dead, unlocked patient on location first plays the patient's stressed event
                // and then leaves.
                if (GameDataManager.Instance.currentPatient != null
                    && !GameDataManager.Instance.currentPatient.alive
                    && isOnLocation
                    && GameDataManager.Instance.currentPatient.unlocked)
                {
                    yield return eventHandler.DoActivateEvent(
                        GameDataManager.Instance.currentPatient.data.gotStressed, LeavePatient);
                }
                else if (GameDataManager.Instance.currentTime <= 0 && !resultScreen.open && !resultScreen.endDayFlowRunning)
                {
                    yield return new WaitForSeconds(1.5f);

                    if (isOnLocation)
                    {
                        LeavePatient();
                    }
                    else
                    {
                        resultScreen.ShowEndDayResult(0);
                    }
                }
                else if (isOnLocation
                         && !resultScreen.open
                         && (GameDataManager.Instance.currentPatient == null 
                             || !GameDataManager.Instance.currentPatient.AvailableForVisit
                             || GameDataManager.Instance.currentPatient.IsResting))
                {
                    LeavePatient();
                }
                else if (!isOnLocation)
                {
                    mapScreen.UpdateMarkers();
                }
            }
            yield break;
        }
        else
        {
            // The game-over flag is set before the outro plays so other systems see it during the
            // outro flow.
            if (data.speaker.type == EventSpeaker.Type.Outro)
            {
                GameDataManager.Instance.gameOver = true;
            }
        }

        data.MarkSeenByPlayer();
        
        // Only the right region stays usable, which is where the event's continue or choice
        // buttons appear.
        SetInputRegions(false, false, true);

        bottomRightButtonPanel.ShowNothing();

        // Tutorial events may force shutters; each override applies only when its isSet flag is
        // true.
        if (data.tutorialData != null)
        {
            if (data.tutorialData.setDevicesShutter.isSet)
            {
                deviceCardsShutter.Set(data.tutorialData.setDevicesShutter.value);
            }

            if (data.tutorialData.setInfoScreenShutter.isSet)
            {
                screenShutter.Set(data.tutorialData.setInfoScreenShutter.value);
            }

            if (data.tutorialData.setMapShutter.isSet)
            {
                mapShutter.Set(data.tutorialData.setMapShutter.value);
            }
        }
        
        yield return new WaitForSeconds(0.5f);

        //Get right text
        string translatedMessage = data.text.Translation();
        string consequencText = Consequence.GetConsequenceText(data);
        // Consequence text goes on a new line after the message. When the message is empty, the
        // consequence text alone is used with leading whitespace trimmed. For example, "Hello" and
        // a consequence text "+1" give "Hello\n+1".
        if (!string.IsNullOrEmpty(consequencText))
        {
            if (translatedMessage == "")
            {
                translatedMessage = consequencText.TrimStart();
            }
            else
            {
                translatedMessage += "\n" + consequencText;
            }
        }

        // Actions run when the player clicks to continue; the steps below add to it in order, and
        // delegates run in the order added.
        Action onClick = null;

        Debug.Log(("Playing event: " + data.name + " : " + translatedMessage));
        
        // Consequences set to apply before the text run here, except for dreams (the dream loop
        // applies them per event) and the outro (its own flow handles it).
        if (data.consequenceTiming == Consequence.ConsequenceTiming.BeforeText
            && data.timing.timing != EventTiming.Timing.Dream
            && data.speaker.type != EventSpeaker.Type.Outro)
        {
            data.ApplyConsequence();
        }

        //Specific Speaker Behaviour
        if (data.timing != null && data.timing.timing == EventTiming.Timing.Dream)
        {
            //Special animation/background for dreams
            gameDisplay.material = dreamMaterial;
            // Dreams hide the cursor and play the whole chain inside this loop instead of through
            // ShowEvent, so no buttons are shown between dream events.
            this.SetCursorActive(false);
            dreamText.SetAlpha(0);
            dreamText.gameObject.SetActive(true);
            EventData nextDreamEvent = data;

            yield return new WaitForSeconds(0.5f);

            while (nextDreamEvent != null)
            {
                // The dream track plays unless the event brings its own music consequence.
                if (!nextDreamEvent.consequences.Exists((Consequence c) =>
                        c.type == Consequence.Type.PlayMusic))
                {
                    MusicHandler.Instance.PlayTrack(MusicHandler.Instance.dream, true, true, 1f, true);
                }
                
                if (nextDreamEvent.consequenceTiming == Consequence.ConsequenceTiming.BeforeText)
                {
                    nextDreamEvent.ApplyConsequence();
                }

                yield return new WaitForSeconds(0.5f);
                dreamText.text = translatedMessage;

                // Fades the text in over 1 s; AfterText consequences wait until the text is fully
                // visible.
                yield return dreamText.TweenAlpha(0, 1f, 1f);
                if (nextDreamEvent.consequenceTiming == Consequence.ConsequenceTiming.AfterText)
                {
                    nextDreamEvent.ApplyConsequence();
                }

                // The player advances with the skip key; OnClick consequences run after that
                // press.
                yield return InputHandler.WaitUntilSkipKey();

                if (nextDreamEvent.consequenceTiming == Consequence.ConsequenceTiming.OnClick)
                {
                    nextDreamEvent.ApplyConsequence();
                }

                yield return dreamText.TweenAlpha(1, 0f, 0.5f);
                nextDreamEvent = nextDreamEvent.PickNextOrNull();
                if (nextDreamEvent != null)
                {
                    // Later dream events show only their translated text; the consequence text
                    // appended earlier applies to the first event only.
                    translatedMessage = nextDreamEvent.text.Translation();
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // After the last dream event the music stops, the normal display material returns and
            // the end callback runs; input is left to that callback.
            MusicHandler.Instance.PlayTrack(null, true, true);
            dreamText.gameObject.SetActive(false);
            SetCursorActive(true);
            onEventChainEnded?.Invoke();
            gameDisplay.material = null;
            yield break;
        }

        if (data.speaker.type == EventSpeaker.Type.Character ||
                 data.speaker.type == EventSpeaker.Type.CharacterBehindClosedDoor)
        {
            yield return new WaitForSeconds(0.5f);
            topRightTV.locationBackground.gameObject.SetActive(true);
            // Records whether a patient object already existed before ShowCharacter, to choose how
            // long to wait for a newly shown character.
            Patient currentPatientHandler = Patient.Get();
            bool playerAlreadyInRoom = currentPatientHandler != null;
            float waitTimeAfterCharacterShown = 0;

            topRightTV.ShowCharacter(data.speaker.patient);
           
            // Switching the patient's variation to the one named by the secondary text needs at
            // least 0.5 s before speaking.
            if (Patient.Get().HasVariations && Patient.Get().currentVariation != data.secondaryText)
            {
                Patient.Get().SetVariation(data.secondaryText);
                waitTimeAfterCharacterShown = Mathf.Max(0.5f, waitTimeAfterCharacterShown);
            }

            // A different patient object after ShowCharacter means a new character appeared. It
            // waits 0.5 s if someone was already there, otherwise 1 s, and the larger of the two
            // waits is used.
            if (currentPatientHandler != Patient.Get())
            {
                waitTimeAfterCharacterShown =
                    Mathf.Max(playerAlreadyInRoom ? 0.5f : 1f, waitTimeAfterCharacterShown);
            }


            // Behind a closed door the radiophone panel shows empty instead of being hidden.
            if (data.speaker.type == EventSpeaker.Type.CharacterBehindClosedDoor)
            {
                radiophonePanel.ShowEmpty();
            }
            else
            {
                yield return ShowRadiophonePanel(false);
            }

            if (data.isSpeaking)
            {
                // Speaking uses the event's mood if set, otherwise the face's current expression.
                var mood = data.setMood.isSet ? data.setMood.value : Patient.Get().face.currentExpression;
                yield return new WaitForSeconds(waitTimeAfterCharacterShown);
                yield return Patient.Get()
                    .Speak(translatedMessage, mood, data.priority);
            }
            else
            {
                if (data.setMood.isSet)
                {
                    Patient.Get().face.currentExpression = data.setMood.value;
                }

                yield return new WaitForSeconds(waitTimeAfterCharacterShown);
                // When the player skips the typewriter, the patient's expression is set from the
                // message keys through the onSkippedMessage callback.
                yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                    data.priority, onSkippedMessage: Patient.Get().ParseExpressionFromStringKey);
            }
        }
        else if (data.speaker.type == EventSpeaker.Type.Radiophone)
        {
            yield return ShowRadiophonePanel(true);
            yield return new WaitForSeconds(0.25f);
            if (data.isSpeaking)
            {
                yield return radiophoneMouth.Speak(bottomRightTV, translatedMessage, data.priority);
            }
            else
            {
                yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                    data.priority);
            }
        }
        else if (data.speaker.type == EventSpeaker.Type.Fax || data.speaker.type == EventSpeaker.Type.Letter)
        {
            // A fax or letter about a patient shows that patient's photo and hides the radiophone
            // panel before the paper appears.
            if (data.speaker.patient != null)
            {
                topRightTV.ShowPatientPhoto(data.speaker.patient);
                yield return ShowRadiophonePanel(false);
            }

            // A resting fax is removed first so only one paper is on screen; the final flag
            // selects letter rather than fax paper.
            if (faxHandler.IsFaxPaperOnScreenAndNotMoving)
            {
                yield return faxHandler.RemoveFax(false);
            }

            yield return faxHandler.ShowFax(translatedMessage,
                data.secondaryText.Translation(), 
                data.speaker.paperType, 
                data.speaker.type == EventSpeaker.Type.Letter);

            // The paper is removed on click unless tutorial data asks to keep it.
            if (data.tutorialData == null || data.tutorialData.clearTextAfterEvent)
            {
                onClick += () => { faxHandler.RemoveFax(true); };
            }
        }
        else if (data.speaker.type == EventSpeaker.Type.Portrait || data.speaker.type == EventSpeaker.Type.Unknown)
        {
            yield return new WaitForSeconds(0.25f);
            // Unknown speakers show a photo with a null patient; Portrait speakers show their
            // patient.
            topRightTV.ShowPatientPhoto(data.speaker.type == EventSpeaker.Type.Unknown ? null : data.speaker.patient);
            yield return ShowRadiophonePanel(false);

            yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                data.priority);
        }
        else if (data.speaker.type == EventSpeaker.Type.EmptyPanel)
        {
            yield return radiophonePanel.ShowEmpty();
            yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                data.priority);
        }
        else if (data.speaker.type == EventSpeaker.Type.Outro)
        {
            // The outro takes over completely: no buttons, no after-text consequences and no end
            // callback from this flow.
            yield return outroHandler.DoOutroFlow(data);
            yield break;
        }
        else if (data.speaker.type == EventSpeaker.Type.EmptyLocation)
        {
            yield return radiophonePanel.Show(false);
            topRightTV.ShowEmptyLocation();

            yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                data.priority);
        }
        else
        {
            yield return bottomRightTV.WriteOutOneLetterAtATime(translatedMessage,
                data.priority);
        }

        if (data.consequenceTiming == Consequence.ConsequenceTiming.AfterText)
        {
            data.ApplyConsequence();
        }


        // Tutorial events may keep their text on screen after the click; otherwise it is cleared.
        if (data.tutorialData == null || data.tutorialData.clearTextAfterEvent)
        {
            //clear new text
            onClick += () => { bottomRightTV.Clear(); };
        }

        onClick += () => { bottomRightButtonPanel.ShowNothing(); };
        if (data.consequenceTiming == Consequence.ConsequenceTiming.OnClick)
        {
            onClick += data.ApplyConsequence;
        }

        // Added last, so input is enabled only after the text is cleared, the buttons are hidden
        // and any OnClick consequence has run.
        onClick += ActivateInputIfAnyTimeLeft;

        // Zero choices give one OK button that ends the chain with a null event, and one choice
        // gives a big button with its text. More choices give two small buttons for the first two
        // only. With tutorial autoEnd set, the zero- and one-choice cases continue at once without
        // a click.
        List<EventData.Choice> availableChoices = data.AvailableChoices();
        if (availableChoices.Count == 0)
        {
            if (data.tutorialData != null && data.tutorialData.autoEnd)
            {
                onClick?.Invoke();
                ShowEvent(null, onEventChainEnded);
            }
            else
            {
                onClick += () => { ShowEvent(null, onEventChainEnded); };
                Instance.ShowBottomRightBigButton(true, Texts.OK, onClick);
            }
        }
        else if (availableChoices.Count == 1)
        {
            if (data.tutorialData != null && data.tutorialData.autoEnd)
            {
                onClick?.Invoke();
                ShowEvent(availableChoices[0].eventData, onEventChainEnded);
            }
            else
            {
                onClick += () => { ShowEvent(availableChoices[0].eventData, onEventChainEnded); };
                Instance.bottomRightButtonPanel.ShowBigButton(
                    availableChoices[0].buttonText.Translation(),
                    onClick,
                    pulsatingMaterialDeepSlow);
            }
        }
        else //Show 2 Choices
        {
            Action onClickChoice1 = () =>
            {
                onClick?.Invoke();
                ShowEvent(availableChoices[0].eventData, onEventChainEnded);
            };

            Action onClickChoice2 = () =>
            {
                onClick?.Invoke();
                ShowEvent(availableChoices[1].eventData, onEventChainEnded);
            };

            Instance.bottomRightButtonPanel.ShowSmallButtons(
                availableChoices[0].buttonText.Translation(),
                availableChoices[1].buttonText.Translation(),
                onClickChoice1, onClickChoice2, pulsatingMaterialDeepSlow);
        }

        // Waits one frame before the coroutine finishes; the chain continues from the button
        // callbacks.
        yield return null;
    }

    
    public void StartTreatment()
    {
        StartCoroutine(DoStartTreatmentFlow());
    }

    /// <summary>
    /// When time is up, input stays off so the end-of-day path controls what the player can do.
    /// </summary>
    private void ActivateInputIfAnyTimeLeft()
    {
        if (GameDataManager.Instance.currentTime > 0)
        {
            SetInputRegions(true, true, true);
        }
    }

    /// <summary>
    /// Enters the treatment layout: device cards and controls open, info screen closed, map hidden
    /// with only its button usable. Input is briefly disabled while the bottom panel clears, and
    /// game time is unpaused.
    /// </summary>
    public IEnumerator DoStartTreatmentFlow()
    {
        deviceSelector.emptyDeviceSlot.Reset();
        // Set before SetMapButtonSprite below, whose tooltip reads this flag to choose the
        // stop-treatment text.
        DeviceSelector.isInTreatment = true;
        Patient.Get().hadPersonalityAtStartOfTreatment = Patient.Get().stats.hasPersonality;
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.treatment);
        SetInputRegions(false, false, false);
        yield return bottomRightButtonPanel.ShowNothing();
        yield return new WaitForSeconds(0.3f);
        SetInputRegions(true, true, true);
        gametimeOfStartedTreatment = GameDataManager.Instance.currentTime;


        locationIllustrationDisplay.gameObject.SetActive(false);
        SetMapButtonSprite(false);
        deviceCardsShutter.Open();
        SetControlsShutter(true);
        screenShutter.Close();
        ShowMapPanel(false, true, false);
        bottomRightTV.Clear();
        midRightSlimPanel.ShowSymptomPoints();

        GameDataManager.Instance.SetTimePaused(false);

        // When the count of patients without symptoms is zero, the first device blinks to draw
        // attention to it.
        if (GameDataManager.Instance.PatientStats.Count(patient => !patient.hasSymptoms) == 0)
        {
            deviceSelector.BlinkDevice0();
        }

        Patient.Get().OnTreatmentStarted();
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.treatment);
        
    }

    /// <summary>
    /// true restores the map sprites and tooltip. false shows the X sprites, with a stop-treatment
    /// tooltip during treatment and a close tooltip otherwise; the flag is read at call time.
    /// </summary>
    public void SetMapButtonSprite(bool normal)
    {
        if (normal)
        {
            mapButton.normalSprite = normalMapSpriteUp;
            mapButton.pressedSprite = normalMapSpriteDown;
            mapButton.tooltip = Texts.Original.map.Translation();
        }
        else
        {
            mapButton.normalSprite = xMapSpriteUp;
            mapButton.pressedSprite = xMapSpriteDown;
            mapButton.tooltip = (DeviceSelector.isInTreatment ? Texts.Original.stopTreatment : Texts.Original.close)
                .Translation();
        }
    }

    public void StartMindScan()
    {
        StartCoroutine(DoStartMindScanFlow());
    }

    /// <summary>
    /// Examination layout: device cards closed, info screen and controls open, examination panel
    /// active, examination points shown.
    /// </summary>
    public IEnumerator DoStartMindScanFlow()
    {
        isInExamination = true;
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.mindScan);
        SetInputRegions(false, false, false);
        yield return bottomRightButtonPanel.ShowNothing();
        SetInputRegions(true, true, true);

        SetMapButtonSprite(false);
        deviceCardsShutter.Close();
        screenShutter.Open();
        SetControlsShutter(true);
        ShowMapPanel(false, true, false);
        bottomRightTV.Clear();
        examinationPanel.SetActive(true);
        midRightSlimPanel.ShowExaminationPoints();
    }

    public void StartExperiment()
    {
        StartCoroutine(DoStartExperimentFlow());
    }

    /// <summary>
    /// isExperimenting is set first; DoShowEventFlow and DoGoToPatientFlow read it to leave ending
    /// an experiment to the experimentation device.
    /// </summary>
    public IEnumerator DoStartExperimentFlow()
    {
        isExperimenting = true;
        patientMonitor.ShowBars(true);
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.treatment);
        deviceCardsShutter.Close();
        SetInputRegions(false, false, false);
        yield return bottomRightButtonPanel.ShowNothing();
        SetInputRegions(true, true, true);

        SetMapButtonSprite(false);
        screenShutter.Open();
        SetControlsShutter(true);
        ShowMapPanel(false, true, false);
        bottomRightTV.Clear();

        experimentationPanel.SetActive(true);
    }

    /// <summary>
    /// Menu music plays only while time remains. Time is paused, and with goToPatient the map
    /// button is restored and the patient menu reopens; otherwise the caller decides where to go.
    /// </summary>
    public void LeaveExamination(bool goToPatient = true)
    {
        if (GameDataManager.Instance.currentTime > 0)
        {
            MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu);
        }

        isInExamination = false;
        GameDataManager.Instance.SetTimePaused(true);
        
        examinationPanel.SetActive(false);
        if (goToPatient)
        {
            SetMapButtonSprite(true);
            GoToPatientMenu();
        }
    }

    /// <summary>
    /// Restores the map button and closes the info screen, then lets the experimentation device on
    /// the panel's object finish last.
    /// </summary>
    public void LeaveExperimentation()
    {
        Debug.Log("Leave Experimentation");
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu);
        isExperimenting = false;
        experimentationPanel.SetActive(false);
        GameDataManager.Instance.SetTimePaused(true);       
        SetMapButtonSprite(true);        
        screenShutter.Close();
        experimentationPanel.GetComponent<ExperimentationDevice>().OnTreatmentEnded();
    }

    /// <summary>
    /// The flag is cleared before the coroutine starts, so a second call during the leave flow is
    /// ignored rather than starting it twice.
    /// </summary>
    public void LeavePatient()
    {
        if (isOnLocation)
        {
            isOnLocation = false;
            StartCoroutine(DoLeavePaitientFlow());
        }
        else
        {
            Debug.Log("LeavePatient call ignored. Player is not with patient.");
        }
    }

    /// <summary>
    /// Returns from a location to the map. It hides the result screen and patient displays when
    /// needed, then either shows the day result or plays an OnMap event and reopens the map.
    /// </summary>
    private IEnumerator DoLeavePaitientFlow()
    {
        // Caches current money for the map's travel calculations at the moment of leaving.
        mapScreen.chachedMoneyForTravelCalculations = GameDataManager.Instance.GetCurrentMoney();
        isOnLocation = false;
        SetInputRegions(false, false, false);
        bottomRightButtonPanel.ShowNothing();

        yield return new WaitForSeconds(0.25f);

        topRightTV.ShowNothing();

        if (resultScreen.open)
        {
            resultScreen.Hide();

            yield return new WaitForSeconds(0.25f);
        }

        if (GameDataManager.Instance.currentPatient == null || !GameDataManager.Instance.currentPatient.AvailableForVisit)
        {
            midRightSlimPanel.ShowNothing();
            patientMonitor.ShowBars(false);
        }

        mapScreen.gameObject.SetActive(true);


        // With no time left the day result is shown and input stays off.
        if (GameDataManager.Instance.currentTime <= 0)
        {
            midRightSlimPanel.ShowNothing();
            mapScreen.OnLeavePatient();
            resultScreen.ShowEndDayResult(0);
        }
        else
        {
            yield return SetAllShutters(false, false, false, false);
            ShowMapPanel(true, false, true);

            // An on-map event plays with the map shutter open and the mid panel cleared; it may
            // consume time, so time is checked again afterwards.
            EventData bestEvent = eventHandler.FindBestEvent(
                EventTiming.Timing.OnMap,
                Priority.None, true, true);
            if (bestEvent != null)
            {
                midRightSlimPanel.ShowNothing();
                mapShutter.Open();
                yield return eventHandler.DoActivateEvent(bestEvent);
            }
            
            // With time left this opens the map and device cards and then restores input;
            // otherwise all shutters stay closed.
            yield return SetAllShutters(GameDataManager.Instance.currentTime > 0,
                GameDataManager.Instance.currentTime > 0);
            if (GameDataManager.Instance.currentTime > 0)
            {
                clock.button.interactable = clock.CanBeInterActable();
                SetInputRegions(true, true, true);
                mapScreen.OnLeavePatient();
            }
        }
    }

    public void LeaveTreatment()
    {
        StartCoroutine(DoLeaveTreatmentFlow());
    }

    /// <summary>
    /// Pauses time, closes device cards and waits for the device selector to finish before the
    /// treatment flag clears. A dead patient, or a patient with time left who is not resting,
    /// returns to the patient menu; any other case leaves.
    /// </summary>
    private IEnumerator DoLeaveTreatmentFlow()
    {
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu);

        GameDataManager.Instance.SetTimePaused(true);

        deviceCardsShutter.Close();

        yield return deviceSelector.OnTreatmentEnded();

        yield return bottomRightTV.Clear();
        SetMapButtonSprite(true);
        DeviceSelector.isInTreatment = false;

        if (!GameDataManager.Instance.currentPatient.alive)
        {
            GoToPatientMenu();
        }
        else if (GameDataManager.Instance.currentTime > 0 && !GameDataManager.Instance.currentPatient.IsResting)
        {
            GoToPatientMenu();
        }
        else
        {
            LeavePatient();
        }
    }

    /// <summary>
    /// Time passes before the animation starts, so the clock already shows the travel cost; the
    /// clock button stays locked until leaving or the next day.
    /// </summary>
    public void TravelToPatient(int travelTime)
    {
        GameDataManager.Instance.PassTime(travelTime);
        clock.button.interactable = false;
        StartCoroutine(DoTravelToPatientFlow(travelTime));
    }


    /// <summary>
    /// Stores the destination ID, then plays the travel animation only when travelTime is above
    /// zero. It then closes all shutters, moves the map to the selected location and opens the
    /// patient menu.
    /// </summary>
    private IEnumerator DoTravelToPatientFlow(int travelTime)
    {
        GameDataManager.Instance.state.currentLocationID = mapScreen.newLocation.location.uniqueIdentifier;

        SetInputRegions(false, false, false);

        bottomRightButtonPanel.ShowNothing();

        deviceCardsShutter.Close();
        yield return new WaitForSeconds(0.25f);

        topRightTV.ShowNothing();
        bottomRightTV.Clear();

        if (travelTime > 0)
        {
            yield return new WaitForSeconds(.5f);

            // Resets every city part before the animation so repeated trips start from the same
            // layout.
            topRightTV.cityParts.Map(cp => cp.transform.localPosition = Vector3.zero);

            topRightTV.travelAnimationHolder.SetActive(true);
            topRightTV.heightMeter.Stop();
            topRightTV.speedometer.Stop();
            AudioHandler.Instance.travel.Play(.5f);
            yield return new WaitForSeconds(1.2f);


            topRightTV.heightMeter.SetCurrentFrame(0);
            topRightTV.heightMeter.Resume();
            topRightTV.speedometer.SetCurrentFrame(0);
            topRightTV.speedometer.Resume();

            int i = 0;
            float travelAnimationDuration = 1.2f;
            foreach (var cp in topRightTV.cityParts)
            {
                // Each part slides to y = -100*sqrt(i) + 1, so later parts move further: i = 0
                // ends at 1, i = 1 at -99 and i = 4 at -199.
                cp.TweenLocalPosition(Vector3.zero, new Vector3(0, -100 * Mathf.Sqrt(i) + 1, 0f),
                    travelAnimationDuration, curve: AnimationCurve.EaseInOut(0, 0, 1, 1));
                i++;
            }

            float maxTravelDotDistance = 150f;
            yield return new WaitForSeconds(travelAnimationDuration - .2f);
            topRightTV.travelAnimationHolder.SetActive(false);

            // The dot starts at the current location, or, if that is over 150 units away, 150
            // units from the destination along the same line. A 400-unit trip therefore starts 150
            // units out.
            Vector3 travelDotStart =
                (mapScreen.currentLocation.transform.localPosition - mapScreen.newLocation.transform.localPosition).magnitude >
                maxTravelDotDistance
                    ? mapScreen.newLocation.transform.localPosition +
                      (mapScreen.currentLocation.transform.localPosition -
                       mapScreen.newLocation.transform.localPosition).normalized * maxTravelDotDistance
                    : mapScreen.currentLocation.transform.localPosition;


            mapScreen.travelDot.gameObject.SetActive(true);
            yield return mapScreen.travelDot.TweenLocalPosition(travelDotStart,
                mapScreen.newLocation.transform.localPosition, 1.5f);
        }

        yield return SetAllShutters(false, false, false, false);

        mapScreen.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.2f);

        mapScreen.travelLine.gameObject.SetActive(false);

        mapScreen.TravelToSelected();

        topRightTV.locationBackground.sprite = mapScreen.currentLocation.location.background;
        
        mapScreen.travelDot.gameObject.SetActive(false);
        GoToPatientMenu();
    }

    public void GoToPatientMenu()
    {
        StartCoroutine(DoGoToPatientFlow());
    }

    /// <summary>
    /// Opens the location screen and decides what happens there: a quest-location event, then one
    /// of several patient cases. Every case ends in an event, buttons or LeavePatient.
    /// </summary>
    public IEnumerator DoGoToPatientFlow()
    {
        // Set at the start so LeavePatient, called by any branch below, actually runs its leave
        // flow.
        isOnLocation = true;
        SetInputRegions(false, false, false);
        bottomRightTV.Clear();
        SetControlsShutter(false);
        yield return screenShutter.Close();

        bottomRightButtonPanel.ShowNothing();
        ShowMapPanel(false, true, false);

        if(GameDataManager.Instance.IsQuestLocationActive(mapScreen.currentLocation.location))
        {
            EventData onLocationEvent = eventHandler.FindBestEvent(EventTiming.Timing.OnLocation, Priority.None, true, false);
            if (onLocationEvent != null)
            {
                yield return eventHandler.DoActivateEvent(onLocationEvent);
                // A location event that started an experiment hands control to the experimentation
                // flow, so this flow stops.
                if (isExperimenting) yield break;
            }
        }

        // The patient must be the current one, at this location and unlocked; with no time left
        // only a dead patient is still shown. Any other case falls through to LeavePatient at the
        // end.
        if (GameDataManager.Instance.currentPatient != null 
            && GameDataManager.Instance.currentPatient.currentLocation == mapScreen.currentLocation.location
            && GameDataManager.Instance.currentPatient.unlocked)
        {
            if (GameDataManager.Instance.currentTime > 0 || !GameDataManager.Instance.currentPatient.alive)
            {
                // Patients that hide until an event show only the location background.
                if (!GameDataManager.Instance.currentPatient.data.hidesUntilEvent)
                {
                    topRightTV.ShowCurrentPatient();
                    Patient.Get().ResetFaceExpression();
                    
                }
                else
                {
                    topRightTV.locationBackground.gameObject.SetActive(true);
                }

                yield return midRightSlimPanel.ShowSymptomInfoIfDeclaredInsane();
                SetInputRegions(true, true, true);
                PatientStats patient = GameDataManager.Instance.currentPatient;

                // Callback run when a patient event ends. It shows the patient, hides the
                // radiophone panel if time remains, and opens device cards for an insane,
                // symptomatic, living patient outside an experiment once research is available.
                Action onPatientEventOver = () =>
                {
                    topRightTV.ShowCurrentPatient();
                };
                
                onPatientEventOver += HideRadioPhonePanelIfAnyTimeLeft;
                
                onPatientEventOver += () =>
                {
                    if (patient.declaredInsane && patient.hasSymptoms && patient.alive && !isExperimenting && ResearchAvailable())
                    {
                        deviceCardsShutter.Open();
                    }
                };

                // Cases are checked in order: dead, out of time or resting, first meeting,
                // declared sane, no symptoms left, first visit today (or multiple special events
                // allowed), and finally a repeat visit today.
                if (!patient.alive)
                {
                    onPatientEventOver += LeavePatient;
                    ShowEvent(patient.data.gotStressed, onPatientEventOver);
                }
                else if (GameDataManager.Instance.currentTime <= 0 || patient.IsResting)
                {
                    LeavePatient();
                }
                else if (patient.HasNeverSeenPlayer())
                {
                    onPatientEventOver += SetButtonsAfterPatientEvent;
                    ShowEvent(patient.data.introEvent, onPatientEventOver);
                    
                }
                else if (patient.declaredSane)
                {
                    Debug.Log("PatientDeclaredSane");
                    ShowEvent(GameDataManager.Instance.currentPatient.data.noTreatment, Instance.LeavePatient);
                }
                else if (!patient.hasSymptoms)
                {
                    // Cured patients are restored: personality points to 6 if the personality was
                    // kept, and health to 6 if below. The matching kept or removed event plays and
                    // the visit ends.
                    if (patient.hasPersonality)
                    {
                        DeactivateInput();
                        yield return new WaitForSeconds(0.4f);
                        patient.personalityPoints = 6;
                        AudioHandler.Instance.gainPersonality.Play(1f, 1.122462f);
                    }

                    if (patient.healthPoints < 6)
                    {
                        yield return new WaitForSeconds(0.4f);
                        patient.healthPoints = 6;
                        AudioHandler.Instance.destress.Play();
                    }
                    
                    yield return new WaitForSeconds(0.4f);

                    onPatientEventOver += LeavePatient;
                    ShowEvent(patient.hasPersonality
                            ? patient.data.personalityKept.Get()
                            : patient.data.personalityRemoved.Get(),
                        onPatientEventOver);
                }
                else if (patient.HasNotSeenPlayerToday() || patient.data.allowMultipleSpecialEventsEachDay)
                {
                    onPatientEventOver += SetButtonsAfterPatientEvent;
                    EventData bestSpecialEvent =
                        eventHandler.FindBestEvent(patient.data.specialEvents, EventTiming.Timing.OnVisit);
                    if (bestSpecialEvent != null)
                    {
                        Debug.Log("special event");
                        ShowEvent(bestSpecialEvent, onPatientEventOver);
                    }
                    else
                    {
                        Debug.Log("greeting");
                        ShowEvent(patient.data.GetGreeting(), onPatientEventOver);
                    }
                }
                else
                {
                    // A repeat visit the same day skips events and shows the buttons directly.
                    topRightTV.ShowCurrentPatient();
                    Patient.Get().ResetFaceExpression();
                    if (GameDataManager.Instance.currentPatient.declaredInsane && ResearchAvailable())
                    {
                        deviceCardsShutter.Open();
                    }

                    SetButtonsAfterPatientEvent();
                }

                GameDataManager.Instance.currentPatient.LogPatientVisited();
                yield break;
            }
        }


        LeavePatient();
    }

    /// <summary>
    /// Hides the radiophone panel after a patient event, unless the day has ended.
    /// </summary>
    private void HideRadioPhonePanelIfAnyTimeLeft()
    {
        if (GameDataManager.Instance.currentTime > 0)
        {
            ShowRadiophonePanel(false);
        }
    }

    /// <summary>
    /// Research counts as available once its tutorial event has been seen, or at any time when
    /// tutorials are off.
    /// </summary>
    public bool ResearchAvailable()
    {
        return eventHandler.reserachTutorial.IsSeenByPlayer()
            || !eventHandler.showTutorial;
    }

    /// <summary>
    /// Shows the mind scan, treatment and experiment buttons only while the patient can be visited,
    /// time remains and no experiment runs. The patient is logged as visited in every case.
    /// </summary>
    private void SetButtonsAfterPatientEvent()
    {
        PatientStats patientStats = GameDataManager.Instance.currentPatient;
        bool hasTimeLeft = GameDataManager.Instance.currentTime > 0;


        if (patientStats.AvailableForVisit)
        {
            if (hasTimeLeft && !isExperimenting)
            {
                bool mindScanIsWorking = this.mindScanIsWorking.Evaluate();
                bool patientIsResting = patientStats.IsResting;
                
                // Mind scan needs a working scanner, no successful examination yet and no rest.
                // Treatment needs an insane diagnosis and no rest. Experiment also needs its
                // tutorial seen or tutorials off. A resting patient gets the resting label on the
                // last two buttons.
                bottomRightButtonPanel.ShowTrippleButtons(
                    (hasTimeLeft && !patientStats.SuccessfullyExamined) && mindScanIsWorking && !patientIsResting,
                    hasTimeLeft && patientStats.declaredInsane && !patientIsResting,
                    hasTimeLeft && patientStats.declaredInsane && !patientIsResting && ((eventHandler.experimentTutorial.IsSeenByPlayer()) || !eventHandler.showTutorial),
                    mindScanIsWorking ? Texts.Original.mindscan.Translation().ToUpper() : Texts.Original.mindscanBroken.Translation().ToUpper(), 
                    !patientIsResting ? Texts.Original.treatment.Translation().ToUpper() : Texts.Original.patientIsRestning.Translation().ToUpper(), 
                    !patientIsResting ? Texts.Original.experiment.Translation().ToUpper() : Texts.Original.patientIsRestning.Translation().ToUpper(),
                    StartMindScan,
                    StartTreatment,
                    StartExperiment,
                    pulsatingMaterialDeepSlow);
            }
        }

        GameDataManager.Instance.currentPatient.LogPatientVisited();
    }

    /// <summary>
    /// Does nothing if the research screen is already hidden. The map button is locked during the
    /// hide animation and re-enabled afterwards only on a location.
    /// </summary>
    public void HideDevicePanel()
    {
        if (!researchScreen.isActiveAndEnabled)
        {
            return;
        }

        bottomRightButtonPanel.ShowNothing();
        mapButton.interactable = false;
        researchScreen.Hide(() => { mapButton.interactable = isOnLocation; });
        SetMapButtonSprite(true);
    }

    /// <summary>
    /// Closes the book and day overview first, so only the research screen is left open; a second
    /// call while it is shown changes nothing.
    /// </summary>
    public void ShowDevicesPanel()
    {
        CloseBookIfOpen();
        dayOverview.Hide();

        if (researchScreen.isActiveAndEnabled)
        {
            return;
        }
        
        bottomRightButtonPanel.ShowNothing();
        bottomRightTV.Clear();

        if (isOnLocation)
        {
            SetMapButtonSprite(false);
        }

        // After the screen shows, the map panel is hidden with its button kept, so the map button
        // closes research.
        researchScreen.Show(() => { ShowMapPanel(false, true, false); });
    }

    /// <summary>
    /// The map button closes the topmost overlay first (book, then day overview, then research) and
    /// otherwise leaves the current location state.
    /// </summary>
    public void MapButtonClicked()
    {
        if (bookOfLunacy.isActiveAndEnabled)
        {
            OnBookButtonClicked();
        }
        else if(dayOverview.isActiveAndEnabled)
        {
            dayOverview.Hide();
        }
        else if (researchScreen.gameObject.activeInHierarchy)
        {
            if (isOnLocation)
            {
                HideDevicePanel();
                GoToPatientMenu();
            }
            else
            {
                ShowMapPanel(true, false, true);
                mapScreen.CurrentMarkerClicked();
            }
        }
        else if (isOnLocation)
        {
            if (DeviceSelector.isInTreatment)
            {
                // A device still running its execution flow cannot be interrupted; the error sound
                // plays instead.
                if (deviceSelector.currentDevice != null && deviceSelector.currentDevice.isDoingExecutionFlow)
                {
                    AudioHandler.Instance.mindscanWrongSound.Play(0.5f);
                }
                else if (Patient.Get().symptompointsAtStartOfTreatment > Patient.Get().stats.symptomPoints)
                {
                    StartCoroutine(DoExitTreatmentFlow());
                }
                else
                {
                    LeaveTreatment();
                }
            }
            else if (isInExamination)
            {
                LeaveExamination();
            }
            else if(isExperimenting)
            {
                LeaveExperimentation();
            }
            else
            {
                LeavePatient();
            }
        }
    }

    /// <summary>
    /// Suspends the treatment (flag off, time paused, device removed) and asks whether to end
    /// today's treatment, with only the right region active for the yes/no buttons.
    /// </summary>
    private IEnumerator DoExitTreatmentFlow()
    {
        DeviceSelector.isInTreatment = false;
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.mindScan);
        AudioHandler.Instance.SetGlobalPitchNormal();
        GameDataManager.Instance.SetTimePaused(true);
        deviceSelector.RemoveDevice();


        SetInputRegions(false, false, false);
        bottomRightTV.Clear();
        yield return deviceCardsShutter.Close();
        yield return bottomRightTV.WriteOutOneLetterAtATime(
            Texts.Original.endTreatmentOfXForToday.Translation(GameDataManager.Instance.currentPatient.data.patientName.Translation()),
            Priority.UltraHigh);
        SetInputRegions(false, false, true);

        bottomRightButtonPanel.ShowSmallButtons(Texts.YES, Texts.NO, OnYesToLeaveTreatment, OnNoToLeaveTreatment, pulsatingMaterialDeepSlow);
    }

    /// <summary>
    /// The patient must rest until the next day, which makes LeaveTreatment leave the location.
    /// </summary>
    void OnYesToLeaveTreatment()
    {
        GameDataManager.Instance.currentPatient.mustRestUntil = GameDataManager.Instance.GetCurrentDay() + 1;
        LeaveTreatment();
    }

    /// <summary>
    /// Restores the treatment state. If the pendulum's time-stop is on cooldown, the music starts
    /// at 0.25 instead of 1 in PlayTrack's fourth argument and the global pitch is lowered.
    /// </summary>
    void OnNoToLeaveTreatment()
    {   
        DeviceSelector.isInTreatment = true;
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.treatment, true, true, DeviceT_Pendulum.timeStoppedInfo.isOnCooldown ? 0.25f : 1f);
        if (DeviceT_Pendulum.timeStoppedInfo.isOnCooldown)
        {
            AudioHandler.Instance.SetGlobalPitchLow();
        }

        bottomRightButtonPanel.ShowNothing();
        GameDataManager.Instance.SetTimePaused(false);
        bottomRightTV.Clear();
        SetInputRegions(true, true, true);
        deviceCardsShutter.Open();
    }

    /// <summary>
    /// With the day overview open, a book on top of it closes first; a second click then closes the
    /// overview.
    /// </summary>
    public void DayButtonClicked()
    {
        if (dayOverview.isActiveAndEnabled)
        {
            if(bookOfLunacy.isActiveAndEnabled)
            {
                CloseBookIfOpen();                
            }
            else
            {
                dayOverview.Hide();
            }        
        }
        else
        {
            dayOverview.Show();
        }
    }

    /// <summary>
    /// Showing the map hides the research screen first. The map's controls follow interactable, and
    /// the map button's interactability is always set from showButton.
    /// </summary>
    public void ShowMapPanel(bool show, bool showButton = false, bool interactable = true)
    {
        if (show && researchScreen.gameObject.activeInHierarchy)
        {
            HideDevicePanel();
        }

        mapScreen.controls.interactable = interactable;
        if (show)
        {
            mapScreen.ShowMap();
        }

        mapButton.interactable = showButton;
    }

    /// <summary>
    /// Closes the book when it is open or when the main screen shutter is not open, so it never
    /// opens over a closed main screen. Otherwise it opens on the page that fits the context:
    /// current device, inspected device, current patient, or the table of contents.
    /// </summary>
    public void OnBookButtonClicked()
    {
        if (bookOfLunacy.gameObject.activeInHierarchy || !startScreenHandlerHandler.mainScreenShutter.isOpen)
        {
            CloseBookIfOpen();
        }
        else
        {
            bookOfLunacy.Show();

            if (DeviceSelector.isInTreatment)
            {
                if (deviceSelector.currentDevice != null)
                {
                    bookOfLunacy.GoToDevicePage(deviceSelector.currentDevice.data);
                }
                else
                {
                    bookOfLunacy.GoToPatientPage(Patient.Get().data, false);
                }
            }
            else if(researchScreen.isActiveAndEnabled && researchScreen.currentlyInspectedDevice != null)
            {
                if (!bookOfLunacy.GoToDevicePage(researchScreen.currentlyInspectedDevice))
                {
                    bookOfLunacy.GoToTableOfContent(); //In case the inspected device has no book page
                }
            }
            else if (GameDataManager.Instance.currentPatient != null && isOnLocation)
            {
                bookOfLunacy.GoToPatientPage(Patient.Get().data, false);
            }
            else
            {
                bookOfLunacy.GoToTableOfContent();
            }
        }
    }

    /// <summary>
    /// Returns the closing tween, or null if the book is not open.
    /// </summary>
    public YieldInstruction CloseBookIfOpen()
    {
        if (bookOfLunacy.gameObject.activeInHierarchy)
        {
            // The book still counts as open at this point, so one is subtracted from the menu
            // count.
            AutoSetMapButton(-1); //because the is another frame between setting the gameobject inactive and calling the animation
            this.InvokeInOneFrame(bookButton.Deselect);
            return bookOfLunacy.TweenOut();
        }

        return null;
    }

    /// <summary>
    /// In device state the X sprite shows: treatment, examination, experiment, any menu on a
    /// location, or two or more menus anywhere. Example: on a location with only the book open, the
    /// count is 1, giving the X sprite and an interactable button. On the map with one menu, the
    /// normal sprite shows and stays clickable. On the map with none, the button is locked.
    /// </summary>
    public void AutoSetMapButton(int adjustNumberOfOpenMenus = 0)
    {
        int numOpen = adjustNumberOfOpenMenus + NumberOfOverlayGameMenus();
        bool isInDeviceState = DeviceSelector.isInTreatment || isInExamination || isExperimenting || (isOnLocation && numOpen > 0) || numOpen > 1;
        SetMapButtonSprite(!isInDeviceState);
        mapButton.interactable = isInDeviceState || numOpen > 0 || isOnLocation;
    }

    /// <summary>
    /// Counts the active overlay menus: day overview, research screen and book.
    /// </summary>
    public int NumberOfOverlayGameMenus()
    {
        return 0
            + (dayOverview.isActiveAndEnabled ? 1 : 0)
            + (researchScreen.isActiveAndEnabled ? 1 : 0)
            + (bookOfLunacy.isActiveAndEnabled ? 1 : 0);
    }

    internal void StartNewDay()
    {
        StartCoroutine(DoNewDayFlow());
    }

    /// <summary>
    /// Runs the start of a day: clock reset, fade-in, optional day overview, startup event, morning
    /// events while tutorials are on, morning perks, then the map with input enabled.
    /// </summary>
    private IEnumerator DoNewDayFlow()
    {
        // Once the event before the wall day has been seen, the day is flagged as a wall day.
        if (eventHandler.dayBeforeWallDay.IsSeenByPlayer())
        {
            GameDataManager.Instance.isWallDay = true;
        }

        //wait for night patients passed
        yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);

        Debug.Log("NEW DAY");
        clock.OnNewDay();
        bottomRightButtonPanel.ShowNothing();
        topRightTV.ShowNothing();
        MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu);
        clock.InstantTimeChange();
        
        yield return FadeToGame();

        // While the day overview is open only the mid and right regions are usable; input goes off
        // again once it closes.
        if (GameDataManager.showDayOverviewOnLoad)
        {
            yield return dayOverview.Show();
            SetInputRegions(false, true, true);

            yield return new WaitWhile(() => dayOverview.isActiveAndEnabled);
            DeactivateInput();
        }

        ShowMapPanel(true, false, true);

        if (eventHandler.showThisOnStartUp)
        {
            yield return eventHandler.DoActivateEvent(eventHandler.showThisOnStartUp.value,DeactivateInput);
        }
        
        if (eventHandler.showTutorial)
        {
            // On a wall day, morning story events play one after another until FindBestEvent
            // returns none.
            if (GameDataManager.Instance.isWallDay)
            {
                EventData bestMornignStoryEvent;
                do
                {
                    bestMornignStoryEvent = eventHandler.FindBestEvent(EventTiming.Timing.InMorning, Priority.High, true, false);

                    yield return eventHandler.DoActivateEvent(bestMornignStoryEvent, DeactivateInput);

                    bottomRightTV.Clear();
                    yield return radiophonePanel.ShowEmpty();
                } while (bestMornignStoryEvent != null);
            }
            else
            {
                // High-priority patient events come first; if there are none, one low-priority
                // morning event is used. Finding either raises the story event's threshold to
                // High.
                List<EventData> importantPatientEvents =
                    eventHandler.FindAllImportantPatientEvents(EventTiming.Timing.InMorning, Priority.High);

                bool foundSomethingImportant = importantPatientEvents.Count > 0;
                if (!foundSomethingImportant)
                {
                    EventData eventWithLowPriority = eventHandler.FindBestEvent(EventTiming.Timing.InMorning, Priority.None, false, true);
                    if (eventWithLowPriority != null)
                    {
                        importantPatientEvents.Add(eventWithLowPriority);
                        foundSomethingImportant = true;
                    }
                }

                Priority prioThreshold = foundSomethingImportant ? Priority.High : Priority.None;

                EventData bestMornignStoryEvent =
                    eventHandler.FindBestEvent(EventTiming.Timing.InMorning, prioThreshold, true, false);

                if (importantPatientEvents.Count > 0)
                {
                    foreach (var imp in importantPatientEvents)
                    {
                        // The patient events stop once time runs out or the next event's
                        // requirements are no longer met, since earlier events can change both.
                        if(GameDataManager.Instance.currentTime <= 0 || !imp.AreRequirementsMet()) break;   
                        yield return eventHandler.DoActivateEvent(imp, DeactivateInput);
                        yield return new WaitForSeconds(0.25f);
                        topRightTV.ShowNothing();
                        yield return new WaitForSeconds(0.25f);
                        if(bestMornignStoryEvent != null && bestMornignStoryEvent.speaker.type == EventSpeaker.Type.Radiophone && GameDataManager.Instance.currentTime > 0)
                            yield return radiophonePanel.ShowEmpty();
                        
                    }

                }

                if (bestMornignStoryEvent != null && GameDataManager.Instance.currentTime > 0)
                {
                    bottomRightTV.Clear();
                    yield return eventHandler.DoActivateEvent(bestMornignStoryEvent, DeactivateInput);
                    DeactivateInput();
                }
                // If the morning used up all the time, the day ends here without the perks or map
                // setup.
                if (GameDataManager.Instance.currentTime <= 0)
                {
                    yield break;
                }
            } 
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Morning perks start on day 3 with tutorials and on day 2 without.
        if ((eventHandler.showTutorial && GameDataManager.Instance.GetCurrentDay() > 2) 
            || (!eventHandler.showTutorial && GameDataManager.Instance.GetCurrentDay() > 1))//because of playable day tutorial
        {
            yield return DoMorningPerksFlow();
        }

        ShowRadiophonePanel(true);
        // Device cards open only once research is available; the map shutter opens.
        SetAllShutters(false, false, ResearchAvailable(), true);
        if (GameDataManager.Instance.GetCurrentDay() != 1 || !eventHandler.showTutorial)
        {
            mapScreen.CurrentMarkerClicked();
        }
        
        mapScreen.chachedMoneyForTravelCalculations = GameDataManager.Instance.GetCurrentMoney();
        ActivateInput();
    }

    /// <summary>
    /// Walks the patient cards from last to first and applies one overnight change to each
    /// qualifying patient, showing the card first. Automatic stress lowers health; otherwise a
    /// carefree perk raises health below 6, or an unwavering perk raises personality below 6.
    /// </summary>
    private IEnumerator DoMorningPerksFlow()
    {
        int PatientsSeen = 0;
        for (int i = mapScreen.patientCards.Count - 1; i >= 0; i--)
        {
            PatientCard card = mapScreen.patientCards[i];
            PatientStats patient = GameDataManager.Instance.GetPatient(card.data);

            if (patient.AvailableForVisit)
            {
                
                bool patientGetsStress = patient.specialSymptomTypesInfo.hasAutoStress;
                bool patientLoseStress = patient.healthPoints < 6 && patient.data.personality.HasPerk(PersonalityPerkData.Type.Carefree);
                bool patientGainsPersonality = patient.hasPersonality && patient.personalityPoints < 6 && patient.data.personality.HasPerk(PersonalityPerkData.Type.Unwavering);
                // A patient qualifies if declared insane or automatically stressed, and one of the
                // three changes applies.
                if ((patient.declaredInsane || patientGetsStress) && (patientGetsStress || patientLoseStress || patientGainsPersonality))
                {
                    
                    yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);
                    // The map shutter opens only before the first patient shown.
                    if (PatientsSeen == 0)
                    {
                        yield return mapShutter.Open();
                        yield return new WaitForSeconds(0.1f);
                    }

                    if (patientGetsStress)
                    {
                        patient.stressRevealedInEvent = true;
                    }
                    
                    mapScreen.OnPatientCardClicked(card.data, false);

                    yield return new WaitForSeconds(0.8f);
                    yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);
                    
                    if (patientGetsStress)
                    {
                        patient.healthPoints--;
                        AudioHandler.Instance.mistake.Play();
                    }
                    else if (patientLoseStress)
                    {
                        patient.healthPoints++;
                        AudioHandler.Instance.gainPersonality.Play();
                    }
                    else if (patientGainsPersonality)
                    {
                        patient.personalityPoints++;
                        AudioHandler.Instance.gainPersonality.Play();
                    }

                    PatientsSeen++;

                    // A patient whose health reaches 0 gets a message and an OK button with only
                    // the right region active. The map markers refresh afterwards. Example: health
                    // 1 with automatic stress drops to 0.
                    if (patient.healthPoints == 0)
                    {
                        yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);
                        AudioHandler.Instance.personalityDestroyed.Play();
                        yield return new WaitForSeconds(1f);
                        bottomRightTV.Clear();
                        yield return bottomRightButtonPanel.ShowNothing();
                        yield return mapShutter.Close();
                        string patientName =
                            GameDataManager.Instance.currentPatient.data.patientName.Translation();
                        string message = Texts.Original.x_GotStressedAndIsNoLongerAvailable.Translation(patientName);
                        yield return bottomRightTV.WriteOutOneLetterAtATime(message, Priority.Low);
                        SetInputRegions(false, false, true);
                        yield return WaitForButtonClicked(Texts.OK);
                        SetInputRegions(false, false, false);
                        patientMonitor.ShowNothing();
                        mapScreen.UpdateMarkers();
                        yield return mapShutter.Open();
                    }
                    else
                    {
                        yield return new WaitForSeconds(1.2f);
                        patientMonitor.ShowNothing();
                    }
                }
            }
        }

        if (PatientsSeen > 0)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Fills the top-right and bottom-right displays for a clicked marker and picks the
    /// bottom-right button. An explicitly passed patient is used before the marker's own patient.
    /// </summary>
    public void PatientMarkerClicked(LocationMarker marker, PatientStats patientToShow = null,
        bool showTravelButton = true)
    {
        locationIllustrationDisplay.sprite = marker.location.illustration;
        locationIllustrationDisplay.SetNativeSize();

        ShowRadiophonePanel(false);

        PatientStats patientToUse = patientToShow ?? marker.FindPatientOnThisLocation;


        // Only a visitable patient becomes current and shows the journal; otherwise the current
        // patient is cleared and the marker's tooltip is shown.
        if (patientToUse != null && patientToUse.AvailableForVisit)
        {
            GameDataManager.Instance.SetCurrentPatient(patientToUse.data);
            topRightTV.ShowPatientPhoto(patientToUse.data, true);
            midRightSlimPanel.ShowSymptomInfoIfDeclaredInsane();
            bottomRightTV.DisplayInstantly(patientToUse.data.journal.Translation(), Priority.UltraHigh);
        }
        else
        {
            GameDataManager.Instance.SetCurrentPatient(null);
            patientMonitor.ShowNothing();
            
            bottomRightTV.DisplayInstantly(marker.GetComponent<UIButton>().tooltip.Translation(), Priority.Low);
        }

        int travelTime = mapScreen.DistToLocation(marker);

        bool patientAvailable = patientToUse != null && patientToUse.AvailableForVisit;
        // Travel is allowed when its time fits the remaining time rounded up: with currentTime 2.3
        // the ceiling is 3, so a 3-unit trip is still allowed.
        bool playerHasEnoughBillableTime = travelTime <= Mathf.CeilToInt(GameDataManager.Instance.currentTime);
        
        

        // Button choice in order: none when travel is off, a resting notice, a travel cost button,
        // go or return to the patient (by visit count), return to the location if the marker is
        // clickable, or nothing.
        if (!showTravelButton)
        {
            bottomRightButtonPanel.ShowNothing();
        }
        else if (patientToUse != null && patientToUse.IsResting)
        {
            bottomRightButtonPanel.ShowBigButton(Texts.Original.patientIsRestning.Translation(), null, null, false, false);
        }
        else if (travelTime > 0)
        {
            bottomRightButtonPanel.ShowCostButton(CostButton.CostType.Time, Texts.Original.travel.Translation(), travelTime,
                false, () => { TravelToPatient(travelTime); }, playerHasEnoughBillableTime, pulsatingMaterialDeepSlow);
        }
        else if (patientAvailable)
        {
            string text = (patientToUse.numberOfVisits > 0 
                    ? Texts.Original.returnToPatient.Translation() 
                    : Texts.Original.goToPatient.Translation()).ToLower();

            bottomRightButtonPanel.ShowBigButton(text,
                () => { TravelToPatient(0); }, pulsatingMaterialDeepSlow, false, true);
        }
        else if (marker.GetComponent<UIButton>().interactable)
        {
            bottomRightButtonPanel.ShowBigButton(Texts.Original.returnToLocation.Translation(),
                () => { TravelToPatient(0); }, pulsatingMaterialDeepSlow, false, true);
        }
        else
        {
            bottomRightButtonPanel.ShowNothing();
        }

        if (patientMonitor.isActiveAndEnabled)
        {
            patientMonitor.UpdateInstant();
        }
    }

    public void ShowBottomRightBigButton(bool show, string text = null, Action onClicked = null)
    {
        if (show)
        {
            bottomRightButtonPanel.ShowBigButton(text, onClicked, normalMaterial: pulsatingMaterialDeepSlow);
        }
        else
        {
            bottomRightButtonPanel.ShowNothing();
        }
    }

    public YieldInstruction ShowRadiophonePanel(bool show)
    {
        return radiophonePanel.Show(show);
    }

    /// <summary>
    /// Every minFlickerTime, highlights the image with probability onChance or clears its material
    /// otherwise. It never ends by itself, so the caller must stop it.
    /// </summary>
    public IEnumerator DoFlicker(Image image, float minFlickerTime = 0.1f, float onChance = 0.5f)
    {
        WaitForSeconds wait = new WaitForSeconds(minFlickerTime);
        while (true)
        {
            yield return wait;
            image.material = UnityEngine.Random.value < onChance ? highlightedMaterial : null;
        }
    }

    /// <summary>
    /// Moves the child under one of three layer containers; the same applies to mid and front.
    /// </summary>
    public void SendToBack(Transform child)
    {
        child.SetParent(back);
    }

    public void SendToMid(Transform child)
    {
        child.SetParent(mid);
    }

    public void SendToFront(Transform child)
    {
        child.SetParent(front);
    }
}
