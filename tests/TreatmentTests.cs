using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Game;

public class TreatmentTests
{
    static GameDataManager Data => GameDataManager.Instance;
    static DeviceSelector Selector => MainUIHandler.Instance.deviceSelector;

    // The visit's way in: Anna chosen on the map, declared insane, then "treatment" chosen.
    static PatientStats ToTreatment(params System.Type[] equip)
    {
        var anna = ToVisit(equip);
        Game.Run("call MainUIHandler.StartTreatment", "wait 3");
        return anna;
    }

    static PatientStats ToVisit(System.Type[] equip)
    {
        Game.ToMapOfDayOne();
        Game.Run("wait 3");
        var anna = Data.PatientStats[0];
        Data.SetCurrentPatient(anna.data);
        MainUIHandler.isOnLocation = true;
        anna.declaredInsane = true;
        Data.SetSymptomPointsAmountForCurrentlyScannedPatient();
        anna.RerollSymptomDistribution();
        foreach (var info in Data.DeviceInfo.Where(d => equip.Any(t => t.Name == d.data.name)))
        {
            info.unlocked = info.equipped = true;
            info.slot = Data.DeviceInfo.Count(d => d.equipped) - 1;
        }
        Selector.SetUpCards();
        MainUIHandler.Instance.topRightTV.ShowCurrentPatient();
        return anna;
    }

    static T Choose<T>() where T : Device
    {
        var card = Selector.GetComponentsInChildren<DeviceCard>().First(c => c.device is T);
        EventTrigger.Send(card.gameObject, EventTriggerType.PointerDown);
        Input.mousePosition = new Vector3(320, 180, 0);
        Game.Run("wait 0.1");
        EventTrigger.Send(card.gameObject, EventTriggerType.PointerUp);
        Input.mousePosition = Vector3.zero;
        Game.WaitFor(() => Selector.currentDevice is T && Selector.currentDevice.controls.interactable);
        return (T)Selector.currentDevice;
    }

    [Fact]
    public void CountingCardOnTheBoardTreatsEverySymptomAndEndsInACure()
    {
        var anna = ToTreatment();
        var counting = Choose<TreatmentD_CountingDevice>();

        Count(counting);
        Assert.Equal(2, anna.symptomPoints);
        Count(counting);
        Count(counting);

        Assert.True(Game.WaitFor(() => Data.state.goodness == 1));
        Assert.True(MainUIHandler.Instance.resultScreen.open);
        Assert.False(DeviceSelector.isInTreatment);
        Assert.False(anna.hasSymptoms);
        Assert.Equal(6, anna.healthPoints);
        Assert.Equal(1, Data.state.goodness);
        Assert.Equal(3, Data.GetDevice(counting.data).numberOfSuccesses);
    }

    [Theory]
    [InlineData("stress")]
    [InlineData("overdose")]
    [InlineData("time")]
    public void TreatmentEndsByStressOverdoseOrTime(string ending)
    {
        var anna = ToTreatment(typeof(DeviceConsumable));
        if (ending == "stress")
        {
            var counting = Choose<TreatmentD_CountingDevice>();
            Count(counting, right: false);
            Count(counting, right: false);
            Assert.Equal(5, anna.healthPoints);
            Count(counting);
            while (anna.alive)
                Count(counting, right: false);
        }
        else if (ending == "overdose")
        {
            Data.GetDevice(Selector.devices.Find(d => d is DeviceConsumable).data).quantity.value = 5;
            for (int i = 0; i < 4; i++)
            {
                Choose<DeviceConsumable>();
                Game.WaitFor(() => Selector.currentDevice == null && !Selector.GetComponentsInChildren<DeviceCard>().Any(c => c.coolDownOverlayAnimation.enabled));
            }
            Assert.True(Patient.Get().OverDosed);
        }
        else
        {
            Game.Run("call GameDataManager.PassTime 240");
        }

        Assert.True(Game.WaitFor(() => MainUIHandler.Instance.resultScreen.open));
        Game.Run("wait 5");
        Assert.False(DeviceSelector.isInTreatment);
        Assert.Equal(ending == "stress", !anna.alive);
        Assert.Equal(ending == "overdose" ? 2 : 0, anna.mustRestUntil);
        Assert.Equal(0, Data.state.goodness);
    }

    // Turns a knob as the player does: press on it, move the cursor round to the step, release.
    static void Turn(UIKnob knob, bool full)
    {
        float angle = (full ? 126f : 85f) * Mathf.PI / 180f;
        EventTrigger.Send(knob.gameObject, EventTriggerType.PointerDown);
        Input.mousePosition = new Vector3(320 + 50 * Mathf.Cos(angle) + knob.transform.position.x, 180 + 50 * Mathf.Sin(angle) + knob.transform.position.y, 0);
        Game.Run("wait 0.04", "key Mouse0");
    }

    [Fact]
    public void ExperimentSweepingTheControlsCompletesALevelForResearchPoints()
    {
        ToVisit(new System.Type[0]);
        Game.Run("call MainUIHandler.StartExperiment", "wait 1");
        var experiment = MainUIHandler.Instance.experimentationPanel.GetComponent<ExperimentationDevice>();
        var anna = Data.currentPatient;
        int points = Data.GetCurrentResearchPoints();

        for (int combination = 0; combination < 64 && anna.experimentationLevel == 0; combination++)
        {
            Game.WaitFor(() => experiment.controls.interactable);
            bool On(int control) => (combination >> control & 1) == 1;
            if (On(0) != experiment.middleKnob.value > 0.5f)
                Turn(experiment.middleKnob, On(0));
            experiment.slider.value = On(1) ? 1 : 0;
            if (On(2) != experiment.buttonToggle.IsOn)
                Game.Run("click buttonToggle");
            if (On(3) != experiment.leftKnob.value > 0.5f)
                Turn(experiment.leftKnob, On(3));
            if (On(4) != experiment.leftFlip.IsOn)
                Game.Run("click leftFlip");
            if (On(5) != experiment.rigthFlip.IsOn)
                Game.Run("click rigthFlip");
            Game.Run("wait 0.04");
        }

        Assert.True(Game.WaitFor(() => anna.experimentationLevel == 1));
        Assert.Equal(points + 5, Data.GetCurrentResearchPoints());
        Assert.Equal(6, anna.healthPoints);
    }
}
