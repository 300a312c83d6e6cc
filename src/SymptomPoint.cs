using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents one of our black boxes on our symptom meter.
/// </summary>
/// <remarks>
/// There can be special symptoms affecting the symptom points, which are represented by blinking colors.
/// You need adequate gear in order to use it.
/// </remarks>
public class SymptomPoint : MonoBehaviour
{
    /// <summary>
    /// SymptomPoint keeps isDisabled equal to !selected through SetSelected; Awake starts both in
    /// the unselected state.
    /// </summary>
    public GameObject graphicsContainer;
    public Image image;
    public Image overlay;
    public Image icon;
    public Image innerBorder;
    public Image outerBorder;
    public Image iceCubeGraphics;
    public Image electriggerGraphics;
    public SimpleSpriteAnimation explosion;
    public UIButton toolTipArea;

    [SerializeField]
    private Material highlightedMateriel;
    private bool _isElectric;
    public ColorData iconColor;
    public ColorData normalColor;
    public ColorData disabledColor;
    public ColorData normalBorderColor;
    public ColorData disabledBorderColor;
    public ColorData iceCubeColor;
    public ColorData electricColor;
    public ColorData bombColor1;
    public ColorData bombColor2;
    public AudioInfo bombBlinkSound;

    /// <summary>
    /// True once the point is being removed, so it is not removed twice.
    /// </summary>
    [HideInInspector]
    public bool isSetForDemolition;

    /// <summary>
    /// If true, this symptom point can be selected to be removed.
    /// </summary>
    /// <remarks>
    /// Clicking on multiple symptom points with the same symptom is removing all of
    /// them at once.
    /// </remarks>
    public bool selected { get; private set; }

    /// <summary>
    /// True means the symptom point has a blinking electric overlay. Removing it with a device that does not ignore
    /// special symptoms puts that device on cooldown.
    /// </summary>
    public bool isElectric
    {
        get
        {
            return _isElectric;
        }
        // Only a false-to-true change starts the blink loop, so setting true again does not stack
        // loops. Setting false ends the running loop at its next cycle and hides the tooltip area.
        set
        {
            var previouslyWasElectric = _isElectric;
            _isElectric = value;
            if (!previouslyWasElectric && _isElectric)
            {
                StartCoroutine(HandleElectricStatus());
            }
            if (_isElectric)
            {
                toolTipArea.gameObject.SetActive(true);
                toolTipArea.tooltip = Texts.Original.electriggerDescription.Translation();
            }
            else
            {
                toolTipArea.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// True means the symptom point has a blinking overlay, indicating it's experiencing a special diagnosis reaction.
    /// </summary>
    public bool isBomb { get; private set; }

    /// <summary>
    /// True means the symptom point has a light blue overlay, indicating it's experiencing a harmful diagnosis reaction.
    /// </summary>
    public bool isIceCube { get; private set; }

    /// <summary>
    /// True means the symptom point is not selected and is shown in its disabled colors.
    /// </summary>
    [System.NonSerialized]
    public bool isDisabled = true;

    /// <summary>
    /// Returns true if the symptom can be removed under normal circumstances, or the current diagnosis tool supports it.
    /// </summary>
    /// <remarks>
    /// Example of an un-removable symptom is IceCubes, which will reverse after a certain time, unless the player
    /// has a device capable of removing the effect.
    /// </remarks>
    public bool canBeRemoved
    {
        // An ice cube blocks removal unless a device is selected and that device ignores special
        // symptoms. With no device selected, an ice-cube point is never removable.
        get { return !this.isIceCube || (MainUIHandler.Instance.deviceSelector.currentDevice != null && MainUIHandler.Instance.deviceSelector.currentDevice.data.ignoresSpecial); }
    }

    /// <summary>
    /// The symptom part in question; Describing knee pain, brain fog etc.
    /// </summary>
    public SymptomPartData data { get; private set; }

    private void Awake()
    {
        this.icon.color = this.iconColor;
        this.image.color = this.isDisabled ? this.disabledColor : this.normalColor;
    }

    /// <summary>
    /// Rolls at most one special status each time the point is enabled. For a point made by
    /// CreateSymptomPoint this runs inside Instantiate, before SetUp and before the point is added
    /// to visiblePoints. The counts below therefore leave this point out, and data is still unset.
    /// </summary>
    private void OnEnable()
    {
        var currentPatient = GameDataManager.Instance.currentPatient;

        var countBombs = MainUIHandler.Instance.symptomPointsBar.visiblePoints.Count(p => p.isBomb);

        // A successful bomb roll ends the method even when the cap blocks the bomb, so that point
        // gets no ice or electric roll.
        if (currentPatient.specialSymptomTypesInfo.hasBoms && UnityEngine.Random.value < 0.2f)
        {
            // Determine the number of bombs before adding a new one
            var maxAllowedBombs = GameDataManager.Instance.GetCurrentDay() <= 30 ? 1 : 2;
            // Up to day 30 at most one bomb may be visible, after that two.
            if (countBombs < maxAllowedBombs)
                StartCoroutine(HandleBombStatus());
            return;
        }

        if (currentPatient.specialSymptomTypesInfo.hasIcecubes && UnityEngine.Random.value < 0.3f)
        {
            var countIceCubes = MainUIHandler.Instance.symptomPointsBar.visiblePoints.Count(p => p.isIceCube);
            // At most three ice cubes may be visible; past the cap the electric roll still runs.
            if (countIceCubes < 3)
            {
                StartCoroutine(HandleIceCubeStatus());
                return;
            }
        }

        if (currentPatient.specialSymptomTypesInfo.hasElectriggers && UnityEngine.Random.value < 0.2f)
        {
            var countElectric = MainUIHandler.Instance.symptomPointsBar.visiblePoints.Count(p => p.isElectric);
            // Only one electric point may be visible at a time.
            if (countElectric < 1)
            {
                this.isElectric = true;
            }
        }
    }

    /// <summary>
    /// Starts the iceCube status with a light blue overlay. The overlay drains over time and the status ends once it is empty.
    /// </summary>
    public IEnumerator HandleIceCubeStatus()
    {
        this.isIceCube = true;
        iceCubeGraphics.gameObject.SetActive(true);
        this.SetOverlay(this.iceCubeColor);
        this.toolTipArea.gameObject.SetActive(true);
        this.toolTipArea.tooltip = Texts.Original.brainFreezerDescription.Translation();
        // Both fills drop by 1/23 per unpaused second, so a full overlay lasts about 23 seconds of
        // running game time.
        while (this.overlay.fillAmount > 0)
        {
            this.iceCubeGraphics.fillAmount -= Time.deltaTime / 23f;
            this.overlay.fillAmount -= Time.deltaTime / 23f;
            // While game time is paused, the drain waits until every pause has ended.
            if (GameDataManager.Instance.IsTimePausedByAnything())
            {
                yield return new WaitWhile(GameDataManager.Instance.IsTimePausedByAnything);
            }
            else
            {
                yield return null;
            }
        }
        this.SetOverlay(null);
        // Both refilled for the next ice cube, since SetOverlay only toggles the overlay and
        // never resets its fill.
        this.overlay.fillAmount = 1f;
        this.iceCubeGraphics.fillAmount = 1f;
        this.iceCubeGraphics.gameObject.SetActive(false);
        this.isIceCube = false;
        this.toolTipArea.gameObject.SetActive(false);
        // Re-evaluates the wrong-device warning, since this point may now be removable.
        MainUIHandler.Instance.symptomPointsBar.HandleWarning();
    }

    /// <summary>
    /// Starts the shock status with a blinking overlay. Can be removed using a "special" device.
    /// </summary>
    public IEnumerator HandleElectricStatus()
    {
        // One cached wait; each cycle is 0.25 s on and 0.25 s off. The flag is read only at the
        // start of a cycle, so the graphics hide up to 0.5 s after it clears, always with the
        // overlay off.
        var wait = new WaitForSeconds(.25f);
        electriggerGraphics.gameObject.SetActive(true);
        while (this.isElectric)
        {
            this.SetOverlay(this.electricColor);
            yield return wait;
            this.SetOverlay(null);
            yield return wait;
        }
        electriggerGraphics.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the bomb status with a blinking overlay which changes between two colors.
    /// It stops once the point is removed.
    /// </summary>
    /// <remarks>
    /// If its lifetime runs out, the point explodes and the patient takes damage unless the health bar is on cooldown.
    /// </remarks>
    public IEnumerator HandleBombStatus()
    {
        this.isBomb = true;
        var currentLifeTime = 0f;

        var maxLifeTime = 27f;
        var maxBlinkDuration = .7f;
        var timeOfStart = GameDataManager.Instance.currentTime;
        this.toolTipArea.gameObject.SetActive(true);
        this.toolTipArea.tooltip = Texts.Original.traumaBombDescription.Translation();

        do
        {
            // Blink time shrinks linearly with age: 0.7 s at age 0, 0.35 s at 13.5, near 0 at 27.
            var blinkDuration = maxBlinkDuration * (1 - currentLifeTime / maxLifeTime);
            bombBlinkSound.Play();
            yield return new WaitForSeconds(0.05f);
            this.SetOverlay(this.bombColor1);
            yield return new WaitForSeconds(blinkDuration);

            yield return new WaitForSeconds(0.05f);
            if (GameDataManager.Instance.IsTimePausedByAnything())
            {
                yield return new WaitWhile(GameDataManager.Instance.IsTimePausedByAnything);
            }

            this.SetOverlay(this.bombColor2);
            yield return new WaitForSeconds(blinkDuration);

            // Removal is checked only here, once per blink cycle, so a marked bomb can finish its
            // current cycle first.
            if (isSetForDemolition)
            {
                // If the point is being removed, stop running the bomb status
                this.SetOverlay(null);
                yield break;
            }

            // Age is start time minus current game time, so it grows while currentTime decreases;
            // the loop ends once it reaches 27.
            currentLifeTime = timeOfStart - GameDataManager.Instance.currentTime;

            // Wait while time is paused before the next iteration
            if (GameDataManager.Instance.IsTimePausedByAnything())
            {
                yield return new WaitWhile(GameDataManager.Instance.IsTimePausedByAnything);
            }
        }
        while (currentLifeTime < maxLifeTime);

        // The explosion sound plays either way; the patient takes damage only when the health bar
        // is not on cooldown, otherwise the screen just shakes.
        if (!MainUIHandler.Instance.patientMonitor.healthBar.coolDownInfo.isOnCooldown)
        {
            Patient.Get().TakeDamage(1);
            AudioHandler.Instance.explosion.Play(1f, 1.25f);
        }
        else
        {
            MainUIHandler.Instance.ShakeScreen();
            AudioHandler.Instance.explosion.Play(1f, 1.25f);
        }
        this.toolTipArea.gameObject.SetActive(false);
        // InstantlyRemovePoint does nothing if the point is already marked for demolition.
        yield return MainUIHandler.Instance.symptomPointsBar.InstantlyRemovePoint(this);
    }

    /// <summary>
    /// Plays a destruction animation and deactivates the corresponding gameobject.
    /// </summary>
    public void Explode()
    {
        // We will be using the variables explosion, and the Game object called "graphicsContainer"
        this.explosion.gameObject.SetActive(true);
        this.graphicsContainer.SetActive(false);
        this.explosion.Resume();
    }

    /// <summary>
    /// A null color hides the overlay instead of tinting it.
    /// </summary>
    private void SetOverlay(ColorData color)
    {
        if (color == null)
        {
            this.overlay.enabled = false;
        }
        else
        {
            this.overlay.enabled = true;
            this.overlay.color = color;
        }
    }

    /// <summary>
    /// Highlights the symptom and makes it mouse-selectable.
    /// </summary>
    public void SetSelected(bool selected, bool showHighlight)
    {
        // The highlight material goes on the image, overlay and outer border; the inner border
        // only changes color.
        this.image.material = showHighlight ? this.highlightedMateriel : null;
        this.overlay.material = showHighlight ? this.highlightedMateriel : null;
        this.outerBorder.material = showHighlight ? this.highlightedMateriel : null;
        this.isDisabled = !selected;
        this.image.color = selected ? this.normalColor : this.disabledColor;
        this.innerBorder.color = selected ? this.normalBorderColor : this.disabledBorderColor;
        this.outerBorder.color = selected ? this.normalColor : this.disabledColor;
        this.selected = selected;
    }

    /// <summary>
    /// Setup the symptom-part data, handled by SymptomPointBar
    /// </summary>
    public void SetUp(SymptomPartData symptom)
    {
        this.data = symptom;
        this.icon.sprite = symptom.icon9x9;
    }
}
