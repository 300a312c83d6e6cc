/*
 * Plays whole-game flows as a player would, through the host's scenes, using the clicks, waits and
 * commands imported from Game, and then checks the game's state. Every fact begins with
 * VisitToTreatment, which goes through Game.ToMapOfDayOne and so starts a new game over an emptied
 * save folder. The facts then cure Anna with the counting device, watch the money and science
 * counters, cure a second patient, or let the day's time run out. Test parallelization is disabled
 * for the assembly, so these flows never share the singletons at the same time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class FlowTests
{
    /// <summary>
    /// These getters read Instance again on every access, so after a scene load they reach the new
    /// singletons rather than keeping references to old ones.
    /// </summary>
    static GameDataManager Data => GameDataManager.Instance;
    static MainUIHandler UI => MainUIHandler.Instance;

    // The first visit as a player plays it: Anna scanned and declared insane, the tutorials that follow, then "treatment".
    static PatientStats VisitToTreatment()
    {
        ScanAnna();
        Click("smallButton1");
        Assert.True(WaitFor(() => UI.bookOfLunacy.isActiveAndEnabled));
        Run("wait 1", "click bookButton");
        // Clicks bigButton for as long as one shows up within 5 seconds, which gets through any
        // number of tutorial pages; the loop ends on the first 5-second wait that finds none.
        while (WaitFor(() => Shown("bigButton") != null, 5))
            Click("bigButton");
        Click("mainButton");
        Click("bigButton");
        Run("wait 1");
        Click("mapButton");
        Assert.True(WaitFor(() => !UI.researchScreen.isActiveAndEnabled));
        Click("trippleButton2");
        // Waits for a DeviceCard as well as the treatment flag, because Choose finds its card with
        // First, which throws when there are no cards.
        Assert.True(WaitFor(() => DeviceSelector.isInTreatment && UI.deviceSelector.GetComponentInChildren<DeviceCard>() != null));
        return Data.currentPatient;
    }

    [Fact]
    public void VisitFromTheMapToACureIsPaidOnOkAndEndsOnTheMap()
    {
        var anna = VisitToTreatment();
        Assert.True(anna.declaredInsane && anna.hasSymptoms);
        Assert.True(UI.eventHandler.reserachTutorial.IsSeenByPlayer());
        // Records the money before the cure so the test can show the reward arrives on the OK
        // click and not while the result screen is open.
        int money = Data.GetCurrentMoney();

        var counting = Choose<TreatmentD_CountingDevice>();
        // Each Count gives one right answer; the loop runs until Anna has no symptoms left,
        // however many points she rolled.
        while (anna.hasSymptoms)
            Count(counting);
        Assert.True(WaitFor(() => Shown("bigButton") != null));
        Assert.True(UI.resultScreen.open);
        Assert.Equal(money, Data.GetCurrentMoney());

        Click("bigButton");
        Assert.Equal(money + Data.state.treatmentReward, Data.GetCurrentMoney());
        // Anna, cured, says so; OK on her words leaves her.
        Assert.True(WaitFor(() => UI.bottomRightTV.GetComponentsInChildren<Text>().Any(t => t.text.Contains("myself again"))));
        Click("bigButton");
        Assert.True(WaitFor(() => UI.mapScreen.gameObject.activeSelf && UI.IsInputRegionsActive()));
        Assert.False(MainUIHandler.isOnLocation);
        Assert.False(DeviceSelector.isInTreatment);
        Assert.False(UI.resultScreen.open);
        // One cure so far, so goodness is 1; the second patient's test expects 2.
        Assert.Equal(1, Data.state.goodness);
        Assert.Equal(money + Data.state.treatmentReward, Data.GetCurrentMoney());
    }

    // The money and science shown on the main UI, once counted to the game's.
    static string Counters()
    {
        // Builds the text in the same "money $ science" form as the data. WaitFor's result is
        // ignored, so after 10 seconds Counters returns whatever is shown and the callers' asserts
        // report any mismatch.
        string shown() => Object.FindObjectOfType<MoneyDisplay>().display.text + " $ " + Object.FindObjectOfType<ScienceDisplay>().display.text;
        WaitFor(() => shown() == Data.GetCurrentMoney() + " $ " + Data.GetCurrentResearchPoints(), 10);
        return shown();
    }

    [Fact]
    public void TheMoneyAndScienceShownCountACurePaidAPillBoughtAndTheDayEnded()
    {
        var anna = VisitToTreatment();
        var counting = Choose<TreatmentD_CountingDevice>();
        while (anna.hasSymptoms)
            Count(counting);
        // Only the money is checked before OK; the shown science isn't compared yet.
        Assert.StartsWith("20 $ ", Counters());
        Click("bigButton");
        int science = Data.GetCurrentResearchPoints();
        // On OK the shown money goes from 20 to 30, and science matches the value read just after
        // the click.
        Assert.Equal("30 $ " + science, Counters());
        Click("bigButton");
        Assert.True(WaitFor(() => UI.IsInputRegionsActive()));
        Click("mainButton");
        Run("wait 1", "click ShopCard(Clone)", "click researchButton", "click mainButton");
        // Buying the shop card brings 30 down to 25.
        Assert.Equal("25 $ " + science, Counters());
        Run("click clockButton", "wait 5");
        // The science gained matches currentTime / 20 with integer division, so a currentTime of
        // 100 adds 5.
        science += (int)Data.currentTime / 20;
        Run("click smallButton1");
        Assert.Equal("25 $ " + science, Counters());
        Click("bigButton");
        // Ending the day takes another 5, from 25 to 20.
        Assert.Equal("20 $ " + science, Counters());
    }

    [Fact]
    public void TwoPatientsTreatedInTurnAreEachCuredOfTheirOwnSymptomPoints()
    {
        var anna = VisitToTreatment();
        var counting = Choose<TreatmentD_CountingDevice>();
        while (anna.hasSymptoms)
            Count(counting);
        Click("bigButton");
        Click("bigButton");
        Assert.True(WaitFor(() => UI.IsInputRegionsActive()));
        Click("Bakery");
        Click("costButton");
        Click("bigButton");
        Click("trippleButton1");
        Scan();
        Click("smallButton1");
        var bruno = Data.currentPatient;
        // Bruno's points are expected to be exactly 5, because the loop below gives exactly five
        // right answers and then expects no symptoms left.
        Assert.Equal(5, bruno.symptomPoints);
        Run("wait 1", "click bookButton");
        Click("bigButton");
        Click("trippleButton2");
        Choose<TreatmentD_CountingDevice>();
        for (int i = 0; i < 5; i++)
            Count(counting);
        Assert.False(bruno.hasSymptoms);
        // Goodness goes up once per cure, so two cures give 2.
        Assert.True(WaitFor(() => Data.state.goodness == 2));
    }

    [Fact]
    public void TimeRunningOutInTreatmentEndsTheDayOnLeavingThePatient()
    {
        var anna = VisitToTreatment();
        // After the day ends, the money should be the current amount minus the maintenance cost.
        int money = Data.GetCurrentMoney() - Data.state.maintenanceCost;

        // Nothing is clicked, so the treatment waits up to 400 seconds of frames until time runs
        // out and the result screen opens.
        Assert.True(WaitFor(() => UI.resultScreen.open, 400));
        Assert.Equal(0f, Data.currentTime);
        Click("bigButton");
        Assert.True(WaitFor(() => UI.resultScreen.endDayFlowRunning));
        Assert.False(MainUIHandler.isOnLocation);
        Assert.False(DeviceSelector.isInTreatment);

        // Shown returns null while no such button is shown, and the ?. keeps the condition false
        // instead of throwing.
        Assert.True(WaitFor(() => Shown("bigButton")?.GetComponentInChildren<Text>().text == "Sleep"));
        Run("click Sleep");
        Assert.True(WaitFor(() => UI.gameDisplay.material == UI.dreamMaterial));
        Run("wait 3", "key Space");
        Assert.True(WaitFor(() => Data.GetCurrentDay() == 2 && !UI.resultScreen.endDayFlowRunning));
        Assert.Equal(money, Data.GetCurrentMoney());
        // The new day starts at 240 while Anna is still alive and still has symptoms; Clara is
        // expected to be unlocked by the end of the day.
        Assert.Equal(240f, Data.currentTime);
        Assert.True(anna.alive && anna.hasSymptoms);
        Assert.True(Data.PatientStats.Find(p => p.data.name == "Clara").unlocked);
    }
}
