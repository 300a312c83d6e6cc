/*
 * Shows one save profile on the start screen and lets the player start, load or erase it. SetUp
 * treats a missing state, or one still on day 1, as empty and offers only a new game. Otherwise it
 * shows the saved figures and wires the load and erase buttons. Each start or load action raises
 * the start screen blocker before GameDataManager loads the game.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProfileSlot : MonoBehaviour
{
    public GameObject infoPanel;
    public UIButton newGameButton;
    public Text newGameTextDisplay;
    public Text profileNameDisplay;
    public Text moneyAmountDisplay;
    public Text scienceAmountDisplay;
    public Text devicesAmountDisplay;
    public Text patientsAmountDisplay;
    public Text timeStampDisplay;
    public Text dayDisplay;
    public UIButton loadButton;
    public UIButton eraseButton; 
    void Start()
    {
        
    }

    public void SetUp(GameState state, int slot)
    {
        // A day-1 save counts as empty, so its slot offers a new game instead of showing its
        // figures.
        if (state == null || state.currentDay == 1)
        {
            infoPanel.SetActive(false);
            newGameTextDisplay.gameObject.SetActive(true);
            newGameButton.interactable = true;
            newGameButton.SetNewOnClickEvent(() => { OnNewGameClicked(slot); });
        }
        else
        {
            infoPanel.SetActive(true);
            newGameTextDisplay.gameObject.SetActive(false);
            newGameButton.interactable = false;
            string[] diffrentModes = new[] { Texts.Original.easy, Texts.Original.normal, Texts.Original.hard };

            // Slot numbers are shown one-based. Difficulty is offset by one into the easy, normal,
            // hard list, so -1 maps to easy, 0 to normal and 1 to hard.
            profileNameDisplay.text = Texts.Original.profileX.Translation(slot+1) + ": " + diffrentModes[state.difficulty +1].Translation();
            moneyAmountDisplay.text = state.money.ToString();
            scienceAmountDisplay.text = state.researchPoints.ToString();
            // Only unlocked devices are counted, and only patients declared sane or insane.
            devicesAmountDisplay.text = state.devices.Count(d=>d.unlocked).ToString();
            patientsAmountDisplay.text = state.patientStats.Count(d=>d.DeclaredSaneOrInsane).ToString();
            timeStampDisplay.text = state.timeStamp;
            dayDisplay.text = Texts.Original.dayX.Translation(state.currentDay);
            // Both branches wire the same buttons; only the profile chosen in the master save gets
            // the highlighted material.
            if (slot != PersistentDataManager.GetMasterSave().chosenProfile)
            {
                loadButton.SetNewOnClickEvent(() => { OnLoadGameClicked(slot); });
                eraseButton.SetNewOnClickEvent(() => { OnEraseGameClicked(slot); });
                infoPanel.GetComponent<Image>().material = null;
                return;
            }
            loadButton.SetNewOnClickEvent(() => { OnLoadGameClicked(slot); });
            eraseButton.SetNewOnClickEvent(() => { OnEraseGameClicked(slot); });
            infoPanel.GetComponent<Image>().material = MainUIHandler.Instance.highlightedMaterial;
        }
    }

    private void OnLoadGameClicked(int profileSaveSlot)
    {
        FindObjectOfType<StartScreenHandler>().startScreenBlocker.SetActive(true);
        // The day comes from the master save's progress for this slot, not from the state shown;
        // the third argument is true for any day other than 1.
        var dayToLoad = PersistentDataManager.GetMasterSave().GetDayProgress(profileSaveSlot);
        GameDataManager.Instance.LoadGame(profileSaveSlot, dayToLoad, dayToLoad != 1);
    }
    
    private void OnNewGameClicked(int profileSaveSlot)
    {
        FindObjectOfType<StartScreenHandler>().startScreenBlocker.SetActive(true);
        GameDataManager.Instance.LoadGame(profileSaveSlot,1);
    }
    
    private void OnEraseGameClicked(int profileSaveSlot)
    {
        // Erasing goes through the start screen handler first, which is handed
        // OnEraseGameConfirmed as its callback.
        MainUIHandler.Instance.startScreenHandlerHandler.OnEraseProfileClicked(()=>OnEraseGameConfirmed(profileSaveSlot));
    }
    private void OnEraseGameConfirmed(int profileSaveSlot)
    {
        PersistentDataManager.DeleteProfile(profileSaveSlot);
        this.SetUp(null, profileSaveSlot);
        // Erasing the profile in use immediately starts a new day-1 game in that same slot.
        if (profileSaveSlot == PersistentDataManager.GetMasterSave().chosenProfile)
        {
            FindObjectOfType<StartScreenHandler>().startScreenBlocker.SetActive(true);
            GameDataManager.Instance.LoadGame(profileSaveSlot, 1);
        }
    }
}
