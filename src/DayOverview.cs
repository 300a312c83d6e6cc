/*
 * Day-select screen for rewinding the current profile. OnEnable builds one DayCard per saved day,
 * OnDisable destroys them, and Update scrolls the card row from the slider. The selected card is
 * known only by its sprite: OnDayCardClicked selects a card and points confirmRewindButton at it,
 * OnRewindButtonPressed greys later days and opens the confirm panel, and ConfirmRewind loads the
 * chosen day.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static TweenExtension;

public class DayOverview : MonoBehaviour
{
    public ScreenShutHandler screenShutHandler;

    public GameObject daysBlocker;

    public GameObject dayCardPrefab;
    public Slider slider;

    public Transform scrollContainer;
    public ScreenShutHandler inputPanelShuthandler;
    public GameObject inputPanel;
    public GameObject inputConfirmPanel;
    public UIButton confirmRewindButton;

    private List<DayCard> cards = new List<DayCard>();

    public float dayWidth;

    int numberOfDaysToShow;

    public Text warning;

    private void OnEnable()
    {
        SetUp();
    }

    private void OnDisable()
    {
        foreach (var card in cards)
        {
            Destroy(card.gameObject);
        }

        cards = new List<DayCard>();
    }

    void Update()
    {
        // The wheel nudges the slider, which clamps the value to its own range.
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            slider.value += Input.GetAxis("Mouse ScrollWheel");
        }

        float lerped = dayWidth;

        // The scroll span is one dayWidth for up to five days, else (days - 4) * dayWidth: with 8
        // days and dayWidth 100, slider 1 shifts the row by -400, putting days 5 to 8 in the first
        // four positions; the int cast snaps to whole units.
        if (numberOfDaysToShow > 5)
        {
            lerped = (numberOfDaysToShow - 4) * dayWidth;
        }

        scrollContainer.localPosition = new Vector2((int)(-slider.value * lerped), scrollContainer.localPosition.y);
    }

    public YieldInstruction Show()
    {
        MainUIHandler.Instance.dayButton.Select();
        MainUIHandler.Instance.CloseBookIfOpen();

        gameObject.SetActive(true);
        MainUIHandler.Instance.AutoSetMapButton(0);

        this.Invoke(() => { AudioHandler.Instance.stamp1.Play(); }, 0.2f);
        this.Invoke(() => { AudioHandler.Instance.stamp3.Play(0.75f); }, 0.2f);

        return screenShutHandler.Close();
    }

    public YieldInstruction Hide()
    {
        // Otherwise null is returned, which a calling coroutine yields on as a one-frame wait.
        if (isActiveAndEnabled && !screenShutHandler.isOpen)
        {
            return StartCoroutine(DoHide());
        }

        return null;
    }

    private System.Collections.IEnumerator DoHide()
    {
        yield return null;
        MainUIHandler.Instance.dayButton.Deselect();
        MainUIHandler.Instance.AutoSetMapButton(-1);
        inputPanelShuthandler.Close();
        yield return screenShutHandler.Open();
        gameObject.SetActive(false);
    }

    void SetUp()
    {
        numberOfDaysToShow = PersistentDataManager.GetMasterSave().GetCurrentDayProgress();

        // From five days on the row starts scrolled to its end so the latest day is in view.
        if (numberOfDaysToShow < 5)
        {
            slider.value = 0;
        }
        else
        {
            slider.value = 1;
        }

        // Days without a saved state get no card, but cards are placed by day number, so such a
        // day leaves a gap.
        for (int i = 1; i <= GameDataManager.Instance.GetCurrentDay(); i++)
        {
            GameState state = PersistentDataManager.GetStateOfCurrentProfile(i);

            if (state != null)
            {
                GameObject go = Instantiate(dayCardPrefab, scrollContainer);
                go.transform.localPosition = new Vector2((i - 1) * dayWidth, 0);
                DayCard card = go.GetComponent<DayCard>();
                card.SetUp(state);
                card.button.SetNewOnClickEvent(() => OnDayCardClicked(card));
                cards.Add(card);
            }
        }

        // At least one saved day is needed here. The last card is marked selected first because
        // OnDayCardClicked looks up the currently selected card and calls SetColorNormal on it.
        cards[cards.Count - 1].SetColorSelected();
        OnDayCardClicked(cards[cards.Count - 1]);

        daysBlocker.SetActive(false);
    }

    public void OnRewindButtonPressed()
    {
        daysBlocker.SetActive(true);
        // The warning shows unless the latest day is chosen, and every later card is greyed.
        DayCard selectedDayCard = cards.Find(c => c.button.overrideSprite == c.selectedCardSprite);
        int index = cards.IndexOf(selectedDayCard);
        warning.enabled = !(index == cards.Count - 1);

        for (int i = index + 1; i < cards.Count; i++)
        {
            cards[i].SetColorDeselected();
        }

        inputPanelShuthandler.Open();
    }

    public void CancelRewind()
    {
        daysBlocker.SetActive(false);
        // Reselecting the last card also restores greyed cards: if card 1 of 5 was chosen, the
        // loop in OnDayCardClicked sets cards 2 to 4 normal, then card 1 normal and card 4
        // selected.
        OnDayCardClicked(cards[cards.Count - 1]);
        inputPanelShuthandler.Close();
    }

    void ConfirmRewind(DayCard chosenDay)
    {
        AudioHandler.Instance.SetGlobalPitchNormal();
        GameDataManager.Instance.LoadGame(PersistentDataManager.GetMasterSave().chosenProfile, chosenDay.day, false);
    }

    void OnDayCardClicked(DayCard card)
    {
        // The confirm button captures this card, so a later rewind loads its day.
        confirmRewindButton.SetNewOnClickEvent(() => ConfirmRewind(card));

        DayCard selectedDayCard = cards.Find(c => c.button.overrideSprite == c.selectedCardSprite);
        int selectedCardIndex = cards.IndexOf(selectedDayCard);

        for (int i = selectedCardIndex; i + 1 < cards.Count; i++)
        {
            cards[i + 1].SetColorNormal();
        }

        selectedDayCard.SetColorNormal();
        card.SetColorSelected();
    }
}
