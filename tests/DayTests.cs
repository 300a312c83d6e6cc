/*
 * Plays whole in-game days through clicks and key presses and checks what each day's end leaves
 * behind: money, patient unlocks, saved progress, a rewind, the wall-day ending and a game over.
 * The helpers must run in order. PlayMorning clicks through the morning until the clock button
 * takes input, EndDayEarly ends the day from the clock, and Sleep clicks through the night and the
 * dream until the day counter rises by one. PlayDay chains all three. Each test starts from
 * Game.ToMapOfDayOne and reads state through the GameDataManager and MainUIHandler singletons and
 * the persistent save.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DayTests
{
    static GameDataManager Data => GameDataManager.Instance;
    static MainUIHandler UI => MainUIHandler.Instance;

    /// <summary>
    /// A control counts as offered when Game.Shown finds it by name; the helpers use this to choose
    /// the next click.
    /// </summary>
    static bool Offered(string name) => Game.Shown(name) != null;

    static PatientStats Patient(string name) => Data.PatientStats.Find(p => p.data.name == name);

    // Clicks OK on the morning's events (and the coffee) until the day's map takes input.
    static void PlayMorning()
    {
        // The loop stops once the clock button is interactable or when WaitFor reports false; the
        // coffee cup is clicked ahead of the big button whenever it is shown.
        while (Game.WaitFor(() => UI.clock.button.interactable || Offered("bigButton") || Offered("coffeeCup")) && !UI.clock.button.interactable)
            Game.Run(Offered("coffeeCup") ? "click coffeeCup" : "click bigButton", "wait 1");
    }

    static void EndDayEarly()
    {
        // As the first test shows, smallButton1 in the clock's choice drops the time from 240 to 0
        // and ends the day.
        Game.Run("click clockButton", "wait 5", "click smallButton1");
        Assert.True(Game.WaitFor(() => Offered("bigButton")));
    }

    // Sleeps: OK on the night's events, then the dream, until the next day begins.
    static void Sleep()
    {
        // The day is read before clicking so the last check can require exactly one more, 1 then 2
        // for instance.
        int day = Data.GetCurrentDay();
        Game.Run("click bigButton", "wait 1");
        // With a limit of 30 passed to WaitFor, each night event is clicked away until the dream
        // material appears on the display instead.
        while (Game.WaitFor(() => Offered("bigButton") || UI.gameDisplay.material == UI.dreamMaterial, 30) && Offered("bigButton"))
            Game.Run("click bigButton", "wait 1");
        // Space leaves the dream, after which the day counter must go up.
        Game.Run("wait 3", "key Space");
        Assert.True(Game.WaitFor(() => Data.GetCurrentDay() == day + 1));
    }

    static void PlayDay()
    {
        PlayMorning();
        EndDayEarly();
        Sleep();
    }

    [Fact]
    public void EndingTheDayEarlyPaysMaintenanceMovesPatientsAndStartsTheNextDay()
    {
        Game.ToMapOfDayOne();
        PlayMorning();
        // On day 1 the clock still holds the full 240 before the choice, and ending the day sets
        // it to 0 and records 12 research points.
        Game.Run("click clockButton", "wait 5");
        Assert.Equal(240f, Data.currentTime);
        Game.Run("click smallButton1");
        Assert.Equal(0f, Data.currentTime);
        Assert.Equal(12, Data.GetCurrentResearchPoints());
        Assert.True(UI.resultScreen.endDayFlowRunning);

        Assert.True(Game.WaitFor(() => Offered("bigButton")));
        // Money is 20 before sleeping and 15 after, and Clara is unlocked with a location only
        // after the night.
        Assert.Equal(20, Data.GetCurrentMoney());
        Assert.False(Patient("Clara").unlocked);
        Sleep();

        Assert.Equal(15, Data.GetCurrentMoney());
        Assert.True(Patient("Clara").unlocked);
        Assert.NotEqual("", Patient("Clara").currentLocationID);
        Assert.Equal(240f, Data.currentTime);
        // Saved progress moves to day 2, and the profile state read with 2 holds the same 15
        // money.
        Assert.Equal(2, PersistentDataManager.GetMasterSave().GetCurrentDayProgress());
        Assert.Equal(15, PersistentDataManager.GetStateOfCurrentProfile(2).money);
        PlayMorning();
        Assert.True(UI.IsInputRegionsActive());
        Assert.Equal("2", UI.clock.dayDisplays[0].text);

        // Day 2's time, running as in a treatment, runs out: the clock pauses it at zero, as on day 1.
        Data.SetTimePaused(false);
        Data.PassTime(240);
        Game.Run("wait 0.1");
        Assert.True(Data.IsTimePaused());
    }

    [Fact]
    public void ALaterMorningShowsItsEventAndPerksThenTheMap()
    {
        Game.ToMapOfDayOne();
        PlayDay();
        PlayMorning();
        // Anna is given auto stress before day 2's night. Day 3's checks then expect the symptom
        // tutorial seen, her stress revealed and her health at 5 against Bruno's 6.
        Patient("Anna").specialSymptomTypesInfo.hasAutoStress = true;
        EndDayEarly();
        Sleep();

        var tutorial = Resources.Load<EventData>("Events/Tutorial/SymptomTutorial");
        PlayMorning();
        Assert.Equal(3, Data.GetCurrentDay());
        Assert.True(Data.state.eventInfoHandler.IsEventSeen(tutorial));
        Assert.Equal(5, Patient("Anna").healthPoints);
        Assert.True(Patient("Anna").stressRevealedInEvent);
        Assert.Equal(6, Patient("Bruno").healthPoints);
        Assert.True(UI.IsInputRegionsActive());
        Assert.True(UI.mapShutter.isOpen || UI.mapShutter.isResting);
        Assert.False(UI.resultScreen.open);
    }

    [Fact]
    public void BeatrixMertensOnceMetIsDeletedFromTheMapAndTheBookAndSavedLocked()
    {
        Game.ToMapOfDayOne();
        PlayMorning();
        var beatrix = Patient("BeatrixMertens");
        var deleted = Resources.Load<EventData>("Events/Characters/BeatrixDeleted");
        // The deleted event's requirements fail until Beatrix's own event has been shown and
        // confirmed.
        Assert.False(deleted.AreRequirementsMet());
        UI.ShowEvent(Resources.Load<EventData>("Events/Characters/BeatrixMertens"));
        Assert.True(Game.WaitFor(() => Offered("bigButton")));
        Game.Run("click bigButton", "wait 1", "click bookButton", "wait 1");
        Assert.Contains(UI.mapScreen.patientCards, c => c.data == beatrix.data);
        Assert.NotNull(UI.bookOfLunacy.FindPage<PatientPage>(p => p.data == beatrix.data));

        // A second click on the book button follows the first before the deleted event is shown.
        Game.Run("click bookButton", "wait 1");
        Assert.True(deleted.AreRequirementsMet());
        UI.ShowEvent(deleted);
        Assert.True(Game.WaitFor(() => Offered("bigButton")));
        Game.Run("click bigButton", "wait 1");
        Assert.DoesNotContain(UI.mapScreen.patientCards, c => c.data == beatrix.data);
        Assert.Null(UI.bookOfLunacy.FindPage<PatientPage>(p => p.data == beatrix.data));
        EndDayEarly();
        Sleep();
        // The state saved for profile 2 after sleeping keeps her 8 symptom points with all three
        // flags false.
        var saved = PersistentDataManager.GetStateOfCurrentProfile(2).patientStats.Find(p => p.uniqueIdentifier == "patient-beatrix");
        Assert.Equal((8, false, false, false), (saved.symptomPoints, saved.declaredSane, saved.declaredInsane, saved.unlocked));
    }

    [Fact]
    public void DayOverviewRewindsToAnEarlierDay()
    {
        Game.ToMapOfDayOne();
        PlayDay();
        PlayMorning();
        Assert.Equal(15, Data.GetCurrentMoney());

        // The overview lists one card per day played, two on day 2. Rewinding through the card and
        // its confirm reloads the scene.
        Game.Run("click dayButton", "wait 2");
        Assert.True(UI.dayOverview.isActiveAndEnabled);
        Assert.Equal(2, UI.dayOverview.GetComponentsInChildren<DayCard>().Length);
        Game.Run("click DayCard(Clone)", "click rewindButton", "wait 1", "click confirmRewindButton");
        // One scene load and an active GameDataManager mark the reloaded scene as ready.
        Assert.True(Game.WaitFor(() => GameDataManager.numberOfSceneLoads == 1 && Data.isActiveAndEnabled));

        Assert.Equal("Treatment", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Data.GetCurrentDay());
        // Day 1's values return: 20 money, Clara locked and saved progress back at 1.
        Assert.Equal(20, Data.GetCurrentMoney());
        Assert.False(Patient("Clara").unlocked);
        Assert.Equal(1, PersistentDataManager.GetMasterSave().GetCurrentDayProgress());
    }

    [Fact]
    public void TheWallDayPlaysTheOutroCreditsAndEndStatistics()
    {
        Game.ToMapOfDayOne(-1);
        // Seven played days from day 1 reach day 8, the count shown later in the end statistics.
        for (int day = 1; day < 8; day++)
            PlayDay();

        var outro = UI.outroHandler;
        Assert.True(Data.isWallDay);
        Assert.True(Game.WaitFor(() => outro.text.text.StartsWith("The gates are closed")));
        Assert.True(Data.gameOver);
        // Space moves the outro on to the credits, and Escape then brings up the end statistics.
        Game.Run("key Space");
        Assert.True(Game.WaitFor(() => outro.creditsTitleDisplay.text == "Thanks"));
        Game.Run("key Escape");
        Assert.True(Game.WaitFor(() => Offered("endStatisticsOKButton")));
        Assert.Equal("8", outro.endingStatistics.days.text);
        Assert.Equal("Behind the wall", outro.endingStatistics.ending.text);
        Assert.Equal("84", outro.endingStatistics.sciencePoints.text);
        Assert.Equal(("0", "0"), (outro.endingStatistics.patientsScanned.text, outro.endingStatistics.patientsDeclaredInsane.text));
        // The event name is the assertion message, so a failure names the extra that was not seen.
        Assert.All(new[] { "Extras/Fax", "Extras/Letter", "Extras/Coffee", "Extras/Alarm", "Extras/AlarmOff", "LibraryCall" },
            e => Assert.True(Resources.Load<EventData>("Events/" + e).IsSeenByPlayer(), e));

        Game.Run("click endStatisticsOKButton");
        Assert.True(Game.WaitFor(() => !outro.gameObject.activeSelf));
        // Confirming the statistics hides the outro, leaves the game paused and disables the
        // resume button.
        Assert.True(Data.gamePaused);
        Assert.False(UI.startScreenHandlerHandler.resumeButton.interactable);
    }

    [Fact]
    public void GameOverWhenTheUpkeepCannotBePaidOpensTheDayOverview()
    {
        Game.ToMapOfDayOne(1);
        PlayDay();
        PlayDay();
        PlayDay();
        PlayMorning();
        EndDayEarly();
        // Night events are clicked until gameOver is set, instead of calling Sleep, which would
        // require a next day.
        while (Game.WaitFor(() => Offered("bigButton") || Data.gameOver) && !Data.gameOver)
            Game.Run("click bigButton", "wait 1");
        Game.Run("wait 5");

        Assert.Equal(-1, Data.GetCurrentMoney());
        Assert.True(Data.gamePaused);
        Assert.True(UI.dayOverview.isActiveAndEnabled);
        Assert.Equal(4, Data.GetCurrentDay());
        // After game over on day 4 with money at -1, the path from GetSavePath(0, 5) must not
        // exist.
        Assert.False(File.Exists(PersistentDataManager.GetSavePath(0, 5)));
    }
}
