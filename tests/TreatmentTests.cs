/*
 * Tests enter a treatment, visit or experiment through Game helpers, act with scripted clicks,
 * drags and counting answers, and read results back from GameDataManager and the device selector.
 * They cover a cure, single scoring of repeated clicks, resuming after a restart, the three ways a
 * treatment ends, and an experiment that sweeps every control setting until the patient's level
 * rises.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class TreatmentTests
{
    static GameDataManager Data => GameDataManager.Instance;
    static DeviceSelector Selector => MainUIHandler.Instance.deviceSelector;

    [Fact]
    public void CountingCardOnTheBoardTreatsEverySymptomAndEndsInACure()
    {
        var anna = Game.ToTreatment();
        var counting = Game.Choose<TreatmentD_CountingDevice>();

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

    [Fact]
    public void QuickClicksOnOneCountingAnswerScoreOnce()
    {
        Game.ToTreatment();
        var counting = Game.Choose<TreatmentD_CountingDevice>();
        // The second's wait lets any late scoring land before the check for a single success.
        Count(counting, clicks: 3);
        Game.Run("wait 1");
        Assert.Equal(1, Data.GetDevice(counting.data).numberOfSuccesses);
    }

    [Fact]
    public void TreatmentGoesOnAfterARestartFromTheDaysSave()
    {
        Game.ToVisit();
        // After the day is advanced and the game restarted, the clicks resume, travel to the
        // patient's current location and reopen treatment, where one right count must leave 2
        // symptom points.
        Game.Run("call GameDataManager.AdvanceCurrentDay");
        Game.Start(keepSaves: true);
        Click("resumeButton");
        Click("bigButton");
        Click(Data.PatientStats[0].currentLocation.name);
        Click("costButton");
        Click("bigButton");
        Click("trippleButton2");
        Count(Game.Choose<TreatmentD_CountingDevice>());
        Assert.Equal(2, Data.currentPatient.symptomPoints);
    }

    [Theory]
    [InlineData("stress")]
    [InlineData("overdose")]
    [InlineData("time")]
    public void TreatmentEndsByStressOverdoseOrTime(string ending)
    {
        var anna = Game.ToTreatment(typeof(DeviceConsumable));
        if (ending == "stress")
        {
            var counting = Game.Choose<TreatmentD_CountingDevice>();
            // Two wrong counts take health to 5, one right count follows, then wrong counts go on
            // until the patient dies.
            Count(counting, right: false);
            Count(counting, right: false);
            Assert.Equal(5, anna.healthPoints);
            Count(counting);
            while (anna.alive)
                Count(counting, right: false);
        }
        else if (ending == "overdose")
        {
            // The consumable's quantity is set to 5 so four uses in a row are available.
            Data.GetDevice(Selector.devices.Find(d => d is DeviceConsumable).data).quantity.value = 5;
            for (int i = 0; i < 4; i++)
            {
                Game.Choose<DeviceConsumable>();
                Game.WaitFor(() => Selector.currentDevice == null && Selector.GetComponentsInChildren<DeviceCard>().All(c => c.button.interactable));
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
        // Only the stress ending kills the patient, only the overdose sets mustRestUntil to 2, and
        // none of the three gives goodness.
        Assert.Equal(ending == "stress", !anna.alive);
        Assert.Equal(ending == "overdose" ? 2 : 0, anna.mustRestUntil);
        Assert.Equal(0, Data.state.goodness);
    }

    // Time running out just as a card is dropped while no device is on: the device its flow attaches is taken off again.
    [Fact]
    public void TreatmentEndingAsACardIsDroppedLeavesNoDeviceOn()
    {
        Game.ToTreatment(typeof(DeviceM_MindMaze));
        Game.Choose<TreatmentD_CountingDevice>();
        var maze = Selector.devices.Find(d => d is DeviceM_MindMaze);
        // Press, drag to 0 0, release and the time jump run in one call, so the ending falls as
        // the card is dropped.
        Game.Run("press " + Game.NameOf(Selector.GetComponentsInChildren<DeviceCard>().First(c => c.device == maze)), "move 0 0", "release", "call GameDataManager.PassTime 240", "wait 5");
        Assert.Null(Selector.currentDevice);
        Assert.False(maze.gameObject.activeSelf);
    }

    // Turns a knob as the player does: press on it, move the cursor round to the step, release.
    static void Turn(UIKnob knob, bool full)
    {
        // The arc is given in degrees, 126 for a full turn and 85 otherwise, e.g. 126 * π / 180 ≈
        // 2.20 radians.
        Game.Run("press " + knob.name, Game.MoveAround(knob, (full ? 126f : 85f) * Mathf.PI / 180f), "release");
    }

    [Theory]
    [InlineData(0)]
    [InlineData(3)]
    public void ExperimentSweepingTheControlsCompletesALevelForResearchPoints(int level)
    {
        Game.ToVisit().experimentationLevel = level;
        Game.Run("call MainUIHandler.StartExperiment", "wait 1");
        var experiment = MainUIHandler.Instance.experimentationPanel.GetComponent<ExperimentationDevice>();
        var anna = Data.currentPatient;
        int points = Data.GetCurrentResearchPoints();

        // At level 3 all groups but one are needed, the even ones found only while the socket they name is the free one: the cables move between sweeps.
        // Each sweep changes one control a step (Gray code), the knobs least often, so that no gauge stays long at full scale.
        for (int combination = 0; combination < 192 && anna.experimentationLevel == level; combination++)
        {
            // Because combination / 64 gives 1 or 2, cable1 goes to cableSocket2 at combination
            // 64, and cable2 goes to cableSocket0 at 128.
            if (combination == 64 || combination == 128)
                Game.Run("press cable" + combination / 64, "move cableSocket" + (combination == 64 ? 2 : 0), "release");
            Game.WaitFor(() => experiment.controls.interactable);
            // The low six bits are XORed with themselves shifted right by one. For example,
            // combination 5 or 69 gives 5 ^ 2 = 7, so each 64-step block repeats the same sweep.
            int gray = combination % 64 ^ combination % 64 >> 1;
            // Control index maps to bit as follows: middleKnob 4, slider 3, buttonToggle 2,
            // leftKnob 5, leftFlip 0, rigthFlip 1. So gray 7 turns on only buttonToggle, leftFlip
            // and rigthFlip.
            bool On(int control) => (gray >> new[] { 4, 3, 2, 5, 0, 1 }[control] & 1) == 1;
            // A control is touched only when it differs from the wanted state, and a knob counts
            // as on above 0.5.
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

        Assert.True(Game.WaitFor(() => anna.experimentationLevel == level + 1));
        // The reward doubles per level: 5 << 0 is 5 points, and 5 << 3 is 40.
        Assert.Equal(points + (5 << level), Data.GetCurrentResearchPoints());
    }
}
