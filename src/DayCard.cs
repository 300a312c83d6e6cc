/*
 * Summary card for one saved day. SetUp copies the day and its counts from a GameState, and the
 * three SetColor methods change text color and card sprite together; DayOverview reads the sprite
 * back to find the selected card, so the sprite doubles as selection state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DayCard : MonoBehaviour
{
    /// <summary>
    /// Read by DayOverview.ConfirmRewind as the day to load.
    /// </summary>
    [HideInInspector] public int day;

    public Text dayDisplay;
    public Text moneyDisplay;
    public Text scienceDisplay;
    public Text devicesDisplay;
    public Text patientsDisplay;
    public UIButton button;

    public ColorData normalTextColor;
    public ColorData selectedTextColor;
    public ColorData inactiveTextColor;

    public Sprite normalCardSprite;
    public Sprite selectedCardSprite;
    public Sprite inactiveCardSprite;

    public virtual void Awake()
    {
        LocalizedFontHandler.HandleAllSubTexts(this);
    }

    private void SetAllTextColor(Color color)
    {
        dayDisplay.color = color;
        moneyDisplay.color = color;
        scienceDisplay.color = color;
        devicesDisplay.color = color;
        patientsDisplay.color = color;
    }

    public void SetColorNormal()
    {
        SetAllTextColor(normalTextColor);
        button.overrideSprite = normalCardSprite;
    }

    public void SetColorSelected()
    {
        SetAllTextColor(selectedTextColor);
        button.overrideSprite = selectedCardSprite;
    }

    public void SetColorDeselected()
    {
        SetAllTextColor(inactiveTextColor);
        button.overrideSprite = inactiveCardSprite;
    }

    public void SetUp(GameState state)
    {
        day = state.currentDay;
        dayDisplay.text = Texts.Original.dayX.Translation(state.currentDay);
        moneyDisplay.text = state.money.ToString();
        scienceDisplay.text = state.researchPoints.ToString();
        // Counts only unlocked devices and patients available for a visit, not every entry.
        devicesDisplay.text = state.devices.Count(d => d.unlocked).ToString();
        patientsDisplay.text = state.patientStats.Count(p => p.AvailableForVisit).ToString();
    }
}
