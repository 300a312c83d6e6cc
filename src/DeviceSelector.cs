/*
 * Builds the treatment device cards from the equipped entries in GameDataManager and runs the one
 * coroutine that swaps the attached device. That coroutine waits out the old device's execution
 * flow, closes the screen shutter, and detaches or uses up the old device. It then attaches the
 * new one if the current symptoms allow it. A request made while a swap runs is cued, and
 * LateUpdate starts it once the swap finishes. LateUpdate also ends the treatment on death, no
 * symptoms left, overdose or time running out, and Update decides whether the main button or the
 * cards take input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceSelector : MonoBehaviour
{
    public UIButton mainButton;
    /// <summary>
    /// One card per equipped device, rebuilt by SetUpCards; a card is matched to a Device through
    /// their shared data.
    /// </summary>
    private List<DeviceCard> cards = new List<DeviceCard>();
    public GameObject deviceCardPrefab;
    public GameObject consumableCardPrefab;
    /// <summary>
    /// A DeviceData only takes effect when one of these carries it, since both the change flow and
    /// SetCardVisibility look it up here.
    /// </summary>
    public List<Device> devices;

    public Device currentDevice;
    public DeviceSlot emptyDeviceSlot;


    /// <summary>
    /// Handle of the running change coroutine, or null. While it is set, ChangeDevice cues requests
    /// instead of starting a second flow, and DoChangeDeviceFlow clears it as its last step.
    /// </summary>
    private Coroutine currentlyChangingFlow;
    /// <summary>
    /// The latest request made during a running change. Each new request replaces it and shows the
    /// replaced one's card again; LateUpdate applies it after the flow ends.
    /// </summary>
    private DeviceData cuedDevice;

    /// <summary>
    /// Static so DeviceSlot and DraggableCard can read it; cleared in Awake and at the start of
    /// OnTreatmentEnded.
    /// </summary>
    public static bool isInTreatment;
    public AudioInfo removeDeviceSound;

    public SimpleSpriteAnimation sparks;

    void Awake()
    {
        isInTreatment = false;
    }
    
    public void BlinkDevice0()
    {
        // Only blinks when exactly one card is equipped.
        if (cards.Count == 1)
        {
            MainUIHandler.Instance.DrawAttentionToButtonWithBlink(cards[0].button,2,3,8f,0.2f, 3f);
        }
    }

    private IEnumerator DoBlinkDevice0()
    {
        // Waits 10 seconds, then runs three rounds of two quick flashes, about a sixth of a second
        // on and off, with a 2-second pause after each round.
        yield return new WaitForSeconds(10f);
        var shortWait = new WaitForSeconds(0.16666f);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                cards[0].button.overrideMaterial = MainUIHandler.Instance.highlightedMaterial;
                yield return shortWait;
                cards[0].button.overrideMaterial = null;
                yield return shortWait;                
            }
            yield return new WaitForSeconds(2f);
        }
    }

    public YieldInstruction ChooseDevice(DeviceData data = null)
    {
        // Each guard returns null without changing anything, so a caller yielding on the result
        // does not wait. Null data asks for the current device to be removed.
        if (MainUIHandler.Instance.resultScreen.open)
            return null;

        if (MainUIHandler.Instance.researchScreen.isActiveAndEnabled)
            return null;

        if (!isInTreatment)
            return null;

        return ChangeDevice(data);
    }


    public void Start()
    {
        SetUpCards();
    }

    public void SetUpCards(DeviceData deviceToHighlight = null)
    {
        // Old cards are destroyed and the list cleared before rebuilding, so repeated calls do not
        // pile up cards.
        foreach (var c in cards) Destroy(c.gameObject);
        cards.Clear();

        int i = 0;
        foreach (var dataInfo in GameDataManager.Instance.DeviceInfo)
        {
            if (dataInfo.equipped)
            {

                DeviceCard card;
                // An entry whose quantity converts to true is a consumable and gets the consumable
                // prefab.
                if ((bool)dataInfo.quantity)
                    card = Instantiate(consumableCardPrefab, transform).GetComponent<DeviceCard>();
                else
                    card = Instantiate(deviceCardPrefab, transform).GetComponent<DeviceCard>();


                card.transform.localPosition = SlotPosition(dataInfo.slot, false);
                card.SetUp(dataInfo.data);
                // Only the card matching deviceToHighlight gets its button's highlight material.
                if (deviceToHighlight == dataInfo.data)
                {
                    card.button.overrideMaterial = card.button.highlightMaterial;   
                }
                cards.Add(card);
                i++;
            }
        }
    }

    public Vector3 SlotPosition(int slot, bool global = false)
    {
        float w = deviceCardPrefab.GetComponent<RectTransform>().rect.width;
        float h = deviceCardPrefab.GetComponent<RectTransform>().rect.height;
        // Two-column grid with a 1-unit gap: slot % 2 picks the column and (-slot)/2, truncated
        // toward zero, the row going down. Slot 3 gives x = 1, y = -1, so (w + 1, -(h + 1)); slot
        // 1 gives (w + 1, 0).
        int x = slot % 2;
        int y = (-slot) / 2;
        // With global set, the selector's world position is added, giving a world-space point
        // instead of a local one.
        return (new Vector3((w + 1) * x, (h + 1) * y, 0)) + (global ? transform.position : Vector3.zero);
    }

    public void OnSymptomRemoved()
    {
        // After a delay of 2 the current device is removed if the remaining symptoms no longer
        // allow it.
        this.Invoke(RemoveDeviceIfNotEffective, 2);
    }

    public void SetCurrentDeviceOnCooldown(float cooldownTime, float delay = 0f)
    {
        // The device is captured now, so a swap during the delay does not move the later cooldown
        // onto another device.
        var device = currentDevice;
        if(device == null) return;
        // The first cooldown covers the delay too: 5 with a delay of 2 is set to 7 now, then to 5
        // when the delay runs out.
        device.SetOnCooldown(cooldownTime + delay);
        this.Invoke(() => SetDeviceOnCoolDown(device, cooldownTime), delay);
    }

    void SetDeviceOnCoolDown(Device device, float cooldownTime)
    { 
        if(device == null) return;
        device.SetOnCooldown(cooldownTime);
        // Removal only happens if this device is still attached; RemoveDevice(DeviceData) returns
        // null otherwise.
        RemoveDevice(device.data);
    }

    YieldInstruction ChangeDevice(DeviceData data, float delay = 0f)
    {
        // The slot's fold animation is reset on every request, even one that ends up cued.
        emptyDeviceSlot.Reset();

        // A flow is already running. This hides the new choice's card, shows the previously cued
        // card again and cues the new choice. It returns null, so callers do not wait on the cued
        // change.
        if (currentlyChangingFlow != null)
        {
            SetCardVisibility(data, false);
            SetCardVisibility(cuedDevice, true);
            cuedDevice = data;
            return null;
        }
        // The Coroutine is both stored and returned, so callers can yield on it.
        return currentlyChangingFlow = StartCoroutine(DoChangeDeviceFlow(data, delay));
    }

    public YieldInstruction RemoveDevice(float delay = 0f)
    {
        return ChangeDevice(null, delay);
    }

    YieldInstruction RemoveDevice(DeviceData data)
    {
        if (currentDevice != null && currentDevice.data == data)
        {
            return RemoveDevice();
        }
        return null;
    }

    public void ShowSparks()
    {
        sparks.Resume();
    }

    void RemoveDeviceIfNotEffective()
    {
        if(currentDevice != null && !currentDevice.data.AllowedWithCurrentSymptoms())
            RemoveDevice();
    }

    IEnumerator DoChangeDeviceFlow(DeviceData data, float delay)
    {
        if(delay > 0)
            yield return new WaitForSeconds(delay);
        var waitShort = new WaitForSeconds(0.2f);
        var waitLong = new WaitForSeconds(0.4f);

        // Null data, or data no Device carries, leaves newValidDevice null, which leads to removal
        // only.
        var newValidDevice = devices.Find(d=> d.data == data);
        SetCardVisibility(data, false);

        // The old device must finish its execution flow before it is decoupled.
        yield return new WaitWhile(()=> currentDevice != null && currentDevice.isDoingExecutionFlow);

        currentDevice?.Decouple();

        // The shutter is closed, and awaited, before any device is swapped.
        if (!MainUIHandler.Instance.screenShutter.isClosed)
        {
            yield return new WaitForSeconds(0.05f);
            yield return MainUIHandler.Instance.screenShutter.Close();
        }
        
        if (currentDevice)
        {
            currentDevice.OnDeviceRemoved();
            var deviceInfo = GameDataManager.Instance.GetDevice(currentDevice.data);
            var quantity = deviceInfo.quantity;
            // For a consumable, a quantity of zero unequips its card and marks it no longer
            // unlocked; with some left, its card reappears. A regular device plays the remove
            // sound and its card is shown again.
            if ((bool)quantity)
            {
                if ((int)quantity == 0)
                {
                    cards.Find(c => c.data == deviceInfo.data).Unequip();
                    deviceInfo.unlocked = false;
                }
                else
                {
                    SetCardVisibility(currentDevice.data, true);
                }
            }
            else
            {
                removeDeviceSound.Play(1);
                SetCardVisibility(currentDevice.data, true);
            }
        }

        if (newValidDevice)
        {
            // A device the current symptoms rule out is not attached: the shutter blinks a warning
            // and no device stays attached.
            if (newValidDevice.data.AllowedWithCurrentSymptoms())
            {
                currentDevice = newValidDevice;
                currentDevice.OnDeviceAdded();

                // The warning is skipped while the symptom bar's movement routine runs.
                if (!MainUIHandler.Instance.symptomPointsBar.isCurrentlyRunningMovementRoutine)
                {
                    MainUIHandler.Instance.symptomPointsBar.HandleWarning(1f);
                }
                
                bool isConsumable = (bool)GameDataManager.Instance.GetDevice(data).quantity;

                // Consumables leave the shutter closed; other devices open it after 0.2 s.
                if(!isConsumable)
                {
                    yield return waitShort;

                    MainUIHandler.Instance.screenShutter.Open();
                }
                
                // The book button blinks as a hint only off hard difficulty, for a non-consumable
                // device that fits the symptoms in the bar and has no correct uses yet.
                if (!GameDataManager.Instance.IsHardDifficulty 
                    && currentDevice.data.WorksWithTheCurrentSymptomsInSymptomBar() 
                    && currentDevice.NumberOfCorrectUses() == 0
                    && !isConsumable)
                {
                    MainUIHandler.Instance.DrawAttentionToButtonWithBlink(MainUIHandler.Instance.bookButton, 3, 1, 0, 0.2f, 0.5f);
                }
                
            }
            else
            {
                // The old device is still referenced here, so the extra 0.4 s wait only happens
                // when one was just removed.
                if(currentDevice)
                    yield return waitLong;
                MainUIHandler.Instance.screenShutter.BlinkWarning();
                currentDevice = null;

                yield return waitLong;
            }
        }
        else
        {
            currentDevice = null;
            MainUIHandler.Instance.symptomPointsBar.HandleWarning(0.5f);
        }
        // Clearing the handle lets the next change start and lets LateUpdate apply a cued device.
        currentlyChangingFlow = null;
    }

    internal bool IsCurrentDeviceDoingExecutionFlow()
    {
        return currentDevice != null && currentDevice.isDoingExecutionFlow;
    }

    void SetCardVisibility(DeviceData data, bool show)
    {
        // Missing data is ignored, and a card is only toggled when a Device in devices carries the
        // data.
        if (!data) return;

        var device = devices.Find(d => d.data == data);
        if(device)
        {
            var card = cards.Find(c => c.data == device.data);
            if(card)
                card.gameObject.SetActive(show);
        }
    }

    bool shouldMainButtonWork()
    {
        // True only outside treatment, and then only when the research screen is closed or the
        // book or day overview is showing.
        return (!MainUIHandler.Instance.researchScreen.isActiveAndEnabled || MainUIHandler.Instance.bookOfLunacy.isActiveAndEnabled || MainUIHandler.Instance.dayOverview.isActiveAndEnabled )&& !isInTreatment;
    }

    public void Update()
{
    var mainButtonWorks = shouldMainButtonWork();
    mainButton.interactable = mainButtonWorks;
        mainButton.Update();
        mainButton.enabled = mainButtonWorks;
        foreach (var card in cards)
        {
            // Cards take input only while the main button does not. During treatment, a card whose
            // cooldown overlay animation is enabled is blocked too.
            card.button.interactable = !mainButtonWorks &&  (!card.coolDownOverlayAnimation.enabled || !isInTreatment);
            card.button.enabled =  card.button.interactable;
            
            if (!mainButtonWorks)
            {
                // Card buttons are updated by hand, and only while the main button is off.
                card.button.Update();
            }
            // Cards stop catching raycasts while the main button is enabled.
            card.GetComponent<Graphic>().raycastTarget = !mainButton.enabled;
        }
    }

    public void LateUpdate()
    {
        // Cooldowns advance every frame, in treatment or not.
        foreach (var c in cards) c.HandleCoolDown();
        if(!isInTreatment) return;
        if(Patient.Get() == null) return;

        bool stopTreatment = false;
        // Stop conditions in order: death, no symptoms left, overdose, and time at or below zero.
        // Death and overdose also set the patient's face.
        if (!Patient.Get().stats.alive)
        {
            stopTreatment = true;
            Patient.Get().face.currentExpression = Face.Expression.Shouting;
            Patient.Get().baseMood = Face.Expression.Shouting;
        }
        else if (!Patient.Get().stats.hasSymptoms)
        {
            stopTreatment = true;
        }
        else if (Patient.Get().OverDosed)
        {
            stopTreatment = true;
            Patient.Get().face.currentExpression = Face.Expression.Relieved;   
        }
        else if (GameDataManager.Instance.currentTime <= 0)
        {
            stopTreatment = true;
        }
        
        
        if (stopTreatment && !MainUIHandler.Instance.resultScreen.open)
        {
            // While time remains, a dead patient with the nose device equipped gets that device
            // instead of the treatment ending. It is switched to unless already attached or cued,
            // the device card shutter closes, and stopping is called off for this frame.
            if (GameDataManager.Instance.currentTime > 0 && !Patient.Get().stats.alive && 
                devices.Exists(d => d is DeviceN_Nose && d.data.IsDeviceEquipped()))
            {
                var nose = devices.Find(d => d is DeviceN_Nose) as DeviceN_Nose;
                if(currentDevice != nose && cuedDevice != nose.data)
                    ChangeDevice(nose.data);
                MainUIHandler.Instance.deviceCardsShutter.Close();
                stopTreatment = false;
            }

            if (stopTreatment)
            {
                MainUIHandler.Instance.CloseBookIfOpen();
                MainUIHandler.Instance.dayOverview.Hide();
                // Alive with symptoms happens only after an overdose or when time runs out. That
                // case shows the result after 1 and removes the device at once; the others use 2.5
                // and 2.
                var featherEnding = Patient.Get().stats.alive && Patient.Get().stats.hasSymptoms;
                MainUIHandler.Instance.resultScreen.ShowPostTreatmentResult(featherEnding ? 1f : 2.5f);
                MainUIHandler.Instance.symptomPointsBar.HandleWarning(1.5f);
                StartCoroutine(OnTreatmentEnded(featherEnding ? 0 : 2));
            }
        }

        // A cued device is applied once no flow runs, unless it is already attached; the cue is
        // cleared either way.
        if (!stopTreatment && cuedDevice != null && currentlyChangingFlow == null)
        {
            if(currentDevice == null || cuedDevice != currentDevice.data)
                ChangeDevice(cuedDevice);
            cuedDevice = null;
        }
    }

    /// <summary>
    /// Clears isInTreatment first, so ChooseDevice rejects further changes from this point on. A
    /// change flow already running is let finish, so the device it attaches is removed after it.
    /// </summary>
    public IEnumerator OnTreatmentEnded(float removementDelay = 0)
    {
        isInTreatment = false;
        // Waits for any running change flow and any execution flow of the attached device to
        // finish.
        yield return new WaitWhile(()=> currentlyChangingFlow != null || currentDevice != null && currentDevice.isDoingExecutionFlow);
        AudioHandler.Instance.SetGlobalPitchNormal();
        
        if (currentDevice)
        {
            // Locks the device's controls before its own treatment-end handling.
            currentDevice.controls.interactable = false;
            currentDevice.OnTreatmentEnded();
            if (currentlyChangingFlow != null)
            {
                // If a change flow is running by now, a removal flow is run directly and awaited
                // instead of the delayed removal.
                yield return StartCoroutine(DoChangeDeviceFlow(null, 0.0f));
                yield break;
            }
            // Removes the device after removementDelay and waits on that removal.
            yield return RemoveDevice(removementDelay);
        }
        else
        {
            // With no device attached, the pendulum's cooldown and its static time-stopped state
            // are cleared, if a pendulum is in devices.
            var timeStoppingDevice = devices.Find(d => d is DeviceT_Pendulum) as DeviceT_Pendulum;
            if (timeStoppingDevice)
            {
                timeStoppingDevice.coolDownInfo.RemoveCoolDown();
                DeviceT_Pendulum.timeStoppedInfo.RemoveCoolDown();
            }
        }
    }

    public void DeselectCard()
    {
        // Clears every card's highlight and refreshes its button.
        foreach (var c in cards)
        {
            c.button.overrideMaterial = null;
            c.button.Update();
        }
    }
}
