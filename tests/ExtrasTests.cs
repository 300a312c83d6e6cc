using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ExtrasTests
{
    static GameDataManager Data => GameDataManager.Instance;

    static UIButton BigButton => Object.FindObjectOfType<BottomRightButtonPanel>().GetComponentsInChildren<UIButton>().First(b => b.name == "bigButton");

    static void ToMapAfterMorningEvent()
    {
        Game.ToMapOfDayOne();
        Game.WaitFor(() => BigButton.isActiveAndEnabled);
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
}
