/*
 * Card for one device in the research screen and the loadout. Assigning data also looks up the
 * matching Device in deviceSelector, while GetInfo finds the DeviceInfo in GameDataManager that
 * holds unlock, quantity, equipped and slot state. SetUp picks sprites and colors from known and
 * unlocked, Update refreshes the symbol every frame, and HandleCoolDown greys the card during
 * treatment cooldowns. Clicking in the research screen shows the summary and a buy, develop or
 * locked panel; Unlock and Equip change the DeviceInfo and have deviceSelector and the research
 * screen rebuild their cards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(DraggableCard))]
public class DeviceCard : MonoBehaviour
{
    public ColorData unlockedDeviceCardSymbol;
    public ColorData lockedDeviceCardSymbol;

    public UIButton button;
    public Image border;
    public Image illustrationDisplay;
    public Image glow;

    public Image symbolDisplay;
    public Text amountDisplay;
    public Image coolDownOverlay;
    public Image coolDownOverlayAnimation;

    public Sprite unLockedSprite;
    public Sprite lockedSprite;
    public Sprite unknownSprite;
    public Sprite exclamationMarkIcon;

    public List<Sprite> unlockedPowerLevelSprites;
    public List<Sprite> lockedPowerLevelSprites;

    DeviceData _data;

    public Device device { get; private set; }

    public DeviceData data
    {
        get { return _data; }
        set
        {
            // Compares against the old value, so the Device search runs only when the data
            // actually changes.
            if(data != value)
            {
                device = MainUIHandler.Instance.deviceSelector.devices.Find(d => d.data == value);
            }

            _data = value;
        }
    }

    public DraggableCard draggable;

    public void Update()
    {
        // Per frame because quantity and the current patient change outside this card.
        SetSymbolSprite();
    }

    public void HandleCoolDown()
    {
        if (device == null)
        {
            return;
        }

        var cDInfo = device.coolDownInfo;

        // The overlay shows only while cooldown info is present and a treatment runs; otherwise it
        // is switched off.
        if (cDInfo && DeviceSelector.isInTreatment)
        {
            if (!coolDownOverlayAnimation.enabled)
            {
                SetCooldownEnabled(true);
            }

            if (cDInfo.ShouldStillBeOnCooldown())
            {
                // The remaining fraction drives the fill: 2 s left of an 8 s cooldown gives 0.25.
                coolDownOverlayAnimation.fillAmount = cDInfo.TimeLeft() / cDInfo.duration;
            }
            else
            {
                // Once expired the cooldown is removed from the device and the card becomes usable
                // again.
                device.RemoveCoolDown();
                SetCooldownEnabled(false); 
            }
        }
        else
        {
            if (coolDownOverlayAnimation.enabled)
            {
                SetCooldownEnabled(false);
            }
        }
    }

    void SetCooldownEnabled(bool enabled)
    {
        // Grayscale plus disabled dragging keep a cooling card from being dragged; null restores
        // the button's normal material.
        button.overrideMaterial = enabled ? MainUIHandler.Instance.grayscaleMaterial : null;
        button.ApplyMaterialToChildre();
        button.Update();
        coolDownOverlayAnimation.enabled = enabled;
        draggable.enabled = !enabled;
    }

    public void SetUp(DeviceData data = null)
    {
        // Without an argument the current data is reused; a new one goes through the setter so
        // device is looked up.
        if (data == null)
        {
            data = this.data;
        }
        else
        {
            this.data = data;
        }

        int level = data.powerLevel;
        illustrationDisplay.enabled = true;
        SetSymbolSprite();

        bool known = data.IsDeviceKnown();
        bool unLocked = data.IsDeviceUnlocked();

        // The glow marks cards that are known but not yet unlocked.
        glow.gameObject.SetActive(known && !unLocked);

        if (known && unLocked)
        {
            border.sprite = unLockedSprite;
            button.overrideSprite = unLockedSprite;
            illustrationDisplay.gameObject.SetActive(true);
            // unLocked is true in this branch, so the full illustration is shown.
            illustrationDisplay.sprite = unLocked ? data.cardIllustration : data.cardIllustrationPreview;
        }
        else
        {
            border.sprite = lockedSprite;
            button.overrideSprite = lockedSprite;
            illustrationDisplay.sprite = unLocked ? data.cardIllustration : data.cardIllustrationPreview;
        }

        // Symbol color, amount color and dragging follow unlocked state alone, so a known but
        // locked card cannot be dragged.
        symbolDisplay.color = data.IsDeviceUnlocked() ? unlockedDeviceCardSymbol : lockedDeviceCardSymbol;
        amountDisplay.color = symbolDisplay.color;
        draggable.enabled = data.IsDeviceUnlocked();
    }

    private void SetSymbolSprite()
    {
        // Devices with a quantity show their count instead of a symbol and skip the personality
        // logic.
        if (GetInfo().quantity)
        {
            amountDisplay.gameObject.SetActive(true);
            symbolDisplay.gameObject.SetActive(false);
            amountDisplay.text = GetInfo().quantity.value.ToString();
            return;
        }
        else
        {
            amountDisplay.gameObject.SetActive(false);
            symbolDisplay.gameObject.SetActive(true);
        }
        symbolDisplay.sprite = data.symbol;

        // With a positive personalityOnSucces and a current patient, the symbol shows the
        // patient's personality icon once declared, unknownSprite while undeclared, and otherwise
        // nothing. The third branch is reached only for a declared patient without a personality;
        // when the value is 6 it still shows the icon if the patient had one at treatment start
        // and treatment is running.
        if (data.personalityOnSucces > 0 && GameDataManager.Instance.currentPatient != null)
        {
            if (GameDataManager.Instance.currentPatient.hasPersonality && GameDataManager.Instance.currentPatient.DeclaredSaneOrInsane)
            {
                symbolDisplay.sprite = GameDataManager.Instance.currentPatient.data.personality.icon;
            }
            else if (!GameDataManager.Instance.currentPatient.DeclaredSaneOrInsane)
            {
                symbolDisplay.sprite = unknownSprite;
            }
            else if (data.personalityOnSucces == 6 && Patient.Get() != null && Patient.Get().hadPersonalityAtStartOfTreatment
                && DeviceSelector.isInTreatment)
            {
                symbolDisplay.sprite = GameDataManager.Instance.currentPatient.data.personality.icon;
            }
            else
            {
                symbolDisplay.sprite = MainUIHandler.Instance.transparentSprite;
            }
        }

        symbolDisplay.SetNativeSize();
    }

    public void OnClicked()
    {
        // Only reacts inside the research screen and not while it tweens.
        if (MainUIHandler.Instance.researchScreen.gameObject.activeInHierarchy && MainUIHandler.Instance.researchScreen.currentTween == null)
        {
            MainUIHandler.Instance.researchScreen.DeselectCards();

            MainUIHandler.Instance.researchScreen.currentlyInspectedDevice = data;

            // The highlight is applied after DeselectCards cleared the other cards.
            button.overrideMaterial = button.highlightMaterial;

            MainUIHandler.Instance.bottomRightTV.DisplayInstantly(data.GetTranslatedSummary(true), Priority.High, 10000f);

            UpdateDeviceInfoPanels();
        }
    }

    private void UpdateDeviceInfoPanels()
    {
        // Time is rounded up first: a currentTime of 4.2 counts as 5, enough for a time cost of 5.
        bool enoughOfResources = Mathf.CeilToInt(GameDataManager.Instance.currentTime) >= data.difficultyAdjustedTimeCostCost &&
            GameDataManager.Instance.GetCurrentMoney() >= data.difficultyAdjustedMoneyCost;

        // Unlocked devices without a quantity have nothing to buy. Quantity devices offer a buy
        // button while below 10, known locked ones a develop button, and unknown ones a science
        // cost button with the total research cost.
        if (data.IsDeviceUnlocked() && !GetInfo().quantity)
        {
            MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
            return;
        }
        else if (data.IsDeviceKnown())
        {
            if (GetInfo().quantity)
            {
                string buttonText = (enoughOfResources ? Texts.Original.buy : Texts.Original.buy).Translation();
                if (GetInfo().quantity < 10)
                {
                    MainUIHandler.Instance.bottomRightButtonPanel.ShowResearchButton(buttonText, data.difficultyAdjustedMoneyCost, data.difficultyAdjustedTimeCostCost,
                        Unlock, enoughOfResources, MainUIHandler.Instance.pulsatingMaterialDeepSlow);
                }
                else
                {
                    MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
                }
            }
            else
            {
                string buttonText = (enoughOfResources ? Texts.Original.develop : Texts.Original.develop).Translation();
                MainUIHandler.Instance.bottomRightButtonPanel.ShowResearchButton(buttonText, data.difficultyAdjustedMoneyCost,
                    data.difficultyAdjustedTimeCostCost,
                    Unlock, enoughOfResources, MainUIHandler.Instance.pulsatingMaterialDeepSlow);
            }
        }
        else
        {
            MainUIHandler.Instance.bottomRightButtonPanel.ShowCostButton(CostButton.CostType.Science, Texts.Original.locked.Translation(),
                data.GetTotalResearchCost(), false, null, false, MainUIHandler.Instance.pulsatingMaterialDeepSlow);
        }
    }

    public void Unlock()
    {
        AudioHandler.Instance.purchasse.Play();
        DeviceInfo info = GetInfo();

        // Captured before unlocking so the first-unlock steps below run only once.
        bool wasLocked = !info.unlocked;
        info.unlocked = true;
        draggable.onDragEndedAudio.Play();

        if (info.quantity)
        {
            // Each purchase adds one, and the panel refresh hides the buy button at 10.
            info.quantity.value += 1;
            UpdateDeviceInfoPanels();
        }

        if (wasLocked)
        {
            // On first unlock the card is redrawn; non-quantity devices are also placed in a free
            // slot if any and their book page opened, and the research screen rebuilds every card.
            SetUp(data);
            if (!info.quantity)
            {
                Equip(false);
                MainUIHandler.Instance.bookOfLunacy.Show();
                MainUIHandler.Instance.bookOfLunacy.GoToDevicePage(data);
                UpdateDeviceUnlockingAchievementStats();
            }
            MainUIHandler.Instance.researchScreen.ResetupAllCards();
        }
    }

    void UpdateDeviceUnlockingAchievementStats()
    {
    }

    public DeviceInfo GetInfo()
    {
        return GameDataManager.Instance.DeviceInfo.Find(d => d.data == data);
    }

    public void Equip(bool allowSwapIFull)
    {
        // Swapping is allowed only when all six slots are taken and the caller permits it;
        // otherwise only free slots are candidates.
        PlaceCardInLoadOutRelativeToCurrentPosition(GameDataManager.Instance.DeviceInfo.Count(d => d.equipped) == 6 && allowSwapIFull);
        
        OnClicked();
    }

    public void PlaceCardInLoadOutRelativeToCurrentPosition(bool allowSwap)
    {
        DeviceInfo info = GetInfo();

        // Holds the candidate slots: all six when swapping, otherwise only the free ones. With no
        // candidates nothing changes.
        List<int> candidateSlots = new List<int>();

        for (int i = 0; i < 6; i++)
        {
            bool isOccupied = false;
            if (!allowSwap)
            {
                foreach (DeviceInfo d in GameDataManager.Instance.DeviceInfo)
                {
                    if (d.equipped && d.slot == i)
                    {
                        isOccupied = true;
                        break;
                    }
                }
            }
            if (!isOccupied)
            {
                candidateSlots.Add(i);
            }
        }

        if (candidateSlots.Count > 0)
        {
            // The nearest candidate wins; a slot must be closer than 1000 units to replace the
            // first candidate.
            float distanceHolder = 1000f;
            int bestSlot = candidateSlots[0];

            foreach (int slot in candidateSlots)
            {
                Vector3 pos = MainUIHandler.Instance.deviceSelector.SlotPosition(slot, true);
                float newDist = (pos - transform.position).magnitude;

                if (newDist < distanceHolder)
                {
                    distanceHolder = newDist;
                    bestSlot = slot;
                }
            }

            DeviceInfo otherInfo = GameDataManager.Instance.DeviceInfo.Find(d => d.equipped && d.slot == bestSlot);

            if (otherInfo != null)
            {
                // The occupant takes this card's old slot and equipped flag, so equipping an
                // unequipped card pushes the occupant out: moving one into slot 3 held by X leaves
                // X unequipped and this card in slot 3, equipped.
                int otherSlot = otherInfo.slot;
                otherInfo.slot = info.slot;
                info.slot = otherSlot;
                otherInfo.equipped = info.equipped;
            }
            else
            {
                info.slot = bestSlot;
            }

            info.equipped = true;
        }

        // Cards are rebuilt even when no slot was found.
        MainUIHandler.Instance.deviceSelector.SetUpCards(data);
    }

    public void Unequip()
    {
        GetInfo().equipped = false;
        // Outside treatment, non-quantity devices also clear the research screen selection.
        if (!DeviceSelector.isInTreatment && !GameDataManager.Instance.GetDevice(data).quantity)
        {
            MainUIHandler.Instance.researchScreen.DeselectCards(true);
        }
        MainUIHandler.Instance.deviceSelector.SetUpCards(null);
    }

    public bool IsEquipped()
    {
        return GetInfo().equipped;
    }
}
