using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ExtrasTests
{
    static GameDataManager Data => GameDataManager.Instance;

    static bool Shows(string label)
    {
        var panel = Object.FindObjectOfType<BottomRightButtonPanel>().flipper.currentPanel;
        return panel.name == "bigButton" && panel.GetComponent<Text>().text == label;
    }

    static void ToMapAfterMorningEvent()
    {
        Game.ToMapOfDayOne();
        Game.WaitFor(() => Shows("OK"));
        Game.Run("click bigButton", "wait 2");
    }

    static void Show(string eventPath)
    {
        MainUIHandler.Instance.ShowEvent(Resources.Load<EventData>(eventPath));
    }

    [Fact]
    public void ResearchScreenSellsConsumablesAndDevelopsDevicesIntoTheLoadout()
    {
        ToMapAfterMorningEvent();
        Game.Run("call MainUIHandler.ShowDevicesPanel", "wait 1");
        Assert.True(MainUIHandler.Instance.researchScreen.isActiveAndEnabled);

        Game.Run("call ShopCard(Clone).OnClicked", "click researchButton");
        var pill = Data.DeviceInfo.Find(d => d.data.type == DeviceData.DeviceType.Consumable);
        Assert.Equal(1, pill.quantity.value);
        Assert.Equal(15, Data.GetCurrentMoney());

        Data.AddResearchPoints(10);
        float time = Data.currentTime;
        Game.Run("call TreatmentCard(Clone).OnClicked", "click researchButton", "wait 1");
        var eye = Data.DeviceInfo.Find(d => d.data.name == "DeviceA_Eye");
        Assert.True(eye.unlocked && eye.equipped);
        Assert.Equal(1, eye.slot);
        Assert.Equal(5, Data.GetCurrentMoney());
        Assert.Equal(time - 20, Data.currentTime, 0);
        Assert.Contains(MainUIHandler.Instance.deviceSelector.GetComponentsInChildren<DeviceCard>(), c => c.data == eye.data);
        Assert.Equal(eye.data, BookController.Instance.FindPage<DevicePage>(p => p.gameObject.activeSelf).data);
    }

    [Fact]
    public void BookListsUnlockedDevicesDeclaredPatientsAndDistricts()
    {
        ToMapAfterMorningEvent();
        Data.GetPatient(Data.allPatients[0]).declaredInsane = true;
        Game.Run("call MainUIHandler.OnBookButtonClicked", "wait 1");
        var book = BookController.Instance;
        Assert.True(book.gameObject.activeSelf);
        Assert.Equal(0, book.CurrentPageIndex);
        Assert.Equal(new[] { "tableOfContent", "TreatmentList", "TreatmentD_CountingDevice", "SpecialList", "PatientList", "PatientPage(Clone)", "DistrictList", "DistrictInfo" },
            book.pages.Select(p => p.name));

        Game.Run("call DeviceInfoBox(Clone).OnItemClicked");
        Assert.Equal("Tally Tuner", book.pages[2].GetComponent<DevicePage>().title.text);
        Game.Run("call PatientInfoBox(Clone).OnItemClicked");
        Assert.Equal(5, book.CurrentPageIndex);
        Game.Run("call BookController.TurnNextPage", "wait 0.1");
        Assert.Equal(2, book.pages[6].GetComponent<DistrictsListHandler>().listParent.childCount);
        Game.Run("call DistrictItem(Clone).OnItemClicked");
        Assert.Equal("Harbour\nFishers and dock workers. Nights are loud.", book.pages[7].GetComponent<Text>().text);

        Game.Run("call MainUIHandler.OnBookButtonClicked", "wait 1");
        Assert.False(book.gameObject.activeSelf);
    }

    [Fact]
    public void MorningEventSpeaksOnTheRadiophoneAndEndsOnOk()
    {
        Game.ToMapOfDayOne();
        var morning = Resources.Load<EventData>("Events/Day1Morning");
        Assert.True(Game.WaitFor(() => Shows("OK")));
        Assert.True(morning.IsSeenByPlayer());
        Assert.True(MainUIHandler.Instance.radiophonePanel.IsVisible());
        Assert.False(MainUIHandler.Instance.IsInputRegionsActive());

        Game.Run("click bigButton", "wait 1");
        Assert.True(MainUIHandler.Instance.IsInputRegionsActive());
        Assert.Null(MainUIHandler.Instance.eventHandler.FindBestEvent(EventTiming.Timing.InMorning));
    }

    [Fact]
    public void FaxPaysItsBonusOnClickThenALetterFollows()
    {
        ToMapAfterMorningEvent();
        var fax = MainUIHandler.Instance.faxHandler;
        Show("Events/Extras/Fax");
        Assert.True(Game.WaitFor(() => Shows("Read on")));
        var paper = fax.letterHandler.letterTypes[0];
        Assert.True(fax.faxMachine.gameObject.activeSelf && paper.gameObject.activeSelf);
        Assert.StartsWith("\nThe Structure thanks you", paper.primaryTextBox.text);
        Assert.Equal("The Structure", paper.secondaryTextBox.text);
        Assert.Equal(20, Data.GetCurrentMoney());

        Game.Run("click bigButton");
        Assert.Equal(25, Data.GetCurrentMoney());
        Assert.True(Game.WaitFor(() => paper.primaryTextBox.text.Contains("my brother") && Shows("OK")));
        Assert.True(paper.gameObject.activeSelf);

        Game.Run("click bigButton", "wait 2");
        Assert.False(paper.gameObject.activeSelf);
        Assert.False(fax.faxMachine.gameObject.activeSelf);
    }

    [Fact]
    public void CoffeeGivesTimeThenTheAlarmBlinksAndADreamWaitsForAKey()
    {
        ToMapAfterMorningEvent();
        var coffee = MainUIHandler.Instance.coffeeMachine;
        var time = Data.currentTime;
        Show("Events/Extras/Coffee");
        Assert.True(Game.WaitFor(() => coffee.coffeeCupCombined.activeInHierarchy));
        Assert.True(MainUIHandler.Instance.radiophonePanel.IsVisible());

        Game.Run("click coffeeCup");
        Assert.True(Game.WaitFor(() => !coffee.gameObject.activeSelf));
        Assert.InRange(Data.currentTime, time + 5, time + 10);
        var alarm = MainUIHandler.Instance.alarmHandler;
        Assert.True(Game.WaitFor(() => Shows("OK")));
        Assert.True(Game.WaitFor(() => alarm.display.material == alarm.material, 3));
        Game.Run("click bigButton", "wait 1");

        var dreamText = MainUIHandler.Instance.dreamText;
        Show("Events/Dream1");
        Assert.True(Game.WaitFor(() => dreamText.gameObject.activeSelf && dreamText.text.StartsWith("You dream")));
        Game.Run("wait 3");
        Assert.True(dreamText.gameObject.activeSelf);
        Game.Run("key Space", "wait 2");
        Assert.False(dreamText.gameObject.activeSelf);
    }
}
