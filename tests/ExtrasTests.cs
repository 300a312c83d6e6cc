/*
 * Tests the parts around treatment: the research screen and shop, the book, timed events on the
 * radiophone, fax, coffee machine, alarm, dream text and TV, and the event data model's
 * Requirement and Consequence types and the handler that picks events. Most tests first reach the
 * map and dismiss the morning event, then show an event with MainUIHandler.ShowEvent and wait for
 * the bottom-right big button to show a label before clicking it on. The requirement and
 * consequence tests build EventData in memory with ScriptableObject.CreateInstance and check them
 * against the live state in GameDataManager, which starts the map at 20 money and is changed as
 * they go. Events and data are loaded by path from Resources.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ExtrasTests
{
    static GameDataManager Data => GameDataManager.Instance;

    static bool Shows(string label)
    {
        // The bottom-right panel's flipper holds one current panel; the label counts only when
        // that panel is the big button.
        var panel = Object.FindObjectOfType<BottomRightButtonPanel>().flipper.currentPanel;
        return panel.name == "bigButton" && panel.GetComponent<Text>().text == label;
    }

    static void ToMapAfterMorningEvent()
    {
        Game.ToMapOfDayOne();
        Game.WaitFor(() => Shows("OK"));
        // Clicking OK ends the morning event, and the two-second wait lets the map become usable.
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
        Game.Run("click mainButton", "wait 1");
        Assert.True(MainUIHandler.Instance.researchScreen.isActiveAndEnabled);

        // One pill is bought from the shop card, leaving 15 of the 20 money.
        Game.Run("click ShopCard(Clone)", "click researchButton");
        var pill = Data.DeviceInfo.Find(d => d.data.type == DeviceData.DeviceType.Consumable);
        Assert.Equal(1, pill.quantity.value);
        Assert.Equal(15, Data.GetCurrentMoney());

        Data.AddResearchPoints(10);
        float time = Data.currentTime;
        // With 10 research points, developing the eye costs 1 money and 20 units of game time,
        // equips it in slot 1 and opens the book on its page.
        Game.Run("click TreatmentCard(Clone)", "click researchButton", "wait 1");
        var eye = Data.DeviceInfo.Find(d => d.data.name == "DeviceA_Eye");
        Assert.True(eye.unlocked && eye.equipped);
        Assert.Equal(1, eye.slot);
        Assert.Equal(14, Data.GetCurrentMoney());
        Assert.Equal(time - 20, Data.currentTime, 0);
        Assert.Contains(MainUIHandler.Instance.deviceSelector.GetComponentsInChildren<DeviceCard>(), c => c.data == eye.data);
        Assert.Equal(eye.data, BookController.Instance.FindPage<DevicePage>(p => p.gameObject.activeSelf).data);
        // Clicking the book button closes the book before dragging cards.
        Game.Run("click bookButton", "wait 1");

        // Dragged off the loadout, the eye is unequipped; dragged from its research card onto the loadout, equipped again.
        Game.Run("press " + Game.NameOf(MainUIHandler.Instance.deviceSelector.GetComponentsInChildren<DeviceCard>().First(c => c.data == eye.data)), "move 0 -50", "release");
        Assert.False(eye.equipped);
        // The eye's research card is dragged 250 left onto the loadout.
        Game.Run("press TreatmentCard(Clone)", "move -250 0", "release");
        Assert.True(eye.equipped);

        // Two more pills leave 4 $, and Buy is refused the third.
        Game.Run("click ShopCard(Clone)", "click researchButton", "click researchButton", "click researchButton");
        // From 14 money at 5 each, 14 − 5 − 5 = 4, so the third click finds too little money.
        Assert.Equal(4, Data.GetCurrentMoney());
    }

    [Fact]
    public void BookListsUnlockedDevicesDeclaredPatientsAndDistricts()
    {
        ToMapAfterMorningEvent();
        // Declaring the first patient insane gives the book a patient page to list.
        Data.GetPatient(Data.allPatients[0]).declaredInsane = true;
        Game.Run("click bookButton", "wait 1");
        var book = BookController.Instance;
        Assert.True(book.gameObject.activeSelf);
        Assert.Equal(0, book.CurrentPageIndex);
        // The first duties text must not be empty; the second ends with the pay per cure.
        Assert.NotEqual("", book.dutiesDisplay1.text);
        Assert.EndsWith("Each cure pays 10 $.", book.dutiesDisplay2.text);
        // Page order is fixed: contents, treatments, one page per unlocked device, specials,
        // patients, one page per listed patient, districts and district info.
        Assert.Equal(new[] { "tableOfContent", "TreatmentList", "TreatmentD_CountingDevice", "SpecialList", "PatientList", "PatientPage(Clone)", "DistrictList", "DistrictInfo" },
            book.pages.Select(p => p.name));

        Game.Run("click Treatments", "click DeviceInfoBox(Clone)");
        // Clicking a device box turns the book to that device's page, index 2.
        Assert.Equal(2, book.CurrentPageIndex);
        Assert.Equal("Tally Tuner", book.pages[2].GetComponent<DevicePage>().title.text);
        // Two turns from page 2 and a click on the patient box land on page 5.
        Game.Run("click turnNextPage", "click turnNextPage", "click PatientInfoBox(Clone)");
        Assert.Equal(5, book.CurrentPageIndex);
        Game.Run("click turnNextPage", "wait 0.1");
        Assert.Equal(2, book.pages[6].GetComponent<DistrictsListHandler>().listParent.childCount);
        Game.Run("click DistrictItem(Clone)");
        Assert.Equal("Harbour\nFishers and dock workers. Nights are loud.", book.pages[7].GetComponent<Text>().text);
        // A turn back and the contents button return to page 0.
        Game.Run("click turnPrevPage", "click contentButtonInBack");
        Assert.Equal(0, book.CurrentPageIndex);

        // A second click on the book button closes it.
        Game.Run("click bookButton", "wait 1");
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
        // While the event speaks, the map's input regions are off; they come back after OK.
        Assert.False(MainUIHandler.Instance.IsInputRegionsActive());

        Game.Run("click bigButton", "wait 1");
        Assert.True(MainUIHandler.Instance.IsInputRegionsActive());
        // Once seen, no morning event is left to pick.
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
        Assert.Equal("\nThe Structure thanks you for your work. A bonus is enclosed.\n\n+5 $", paper.primaryTextBox.text);
        Assert.Equal("The Structure", paper.secondaryTextBox.text);
        // The bonus is not paid when the letter shows, only when Read on is clicked.
        Assert.Equal(20, Data.GetCurrentMoney());

        Game.Run("click bigButton");
        Assert.Equal(25, Data.GetCurrentMoney());
        // A second letter follows on the same paper, waited on until its text mentions a brother
        // and OK shows.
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
        // The coffee moves the clock forward by between 5 and 10.
        Assert.InRange(Data.currentTime, time + 5, time + 10);
        var alarm = MainUIHandler.Instance.alarmHandler;
        Assert.True(Game.WaitFor(() => Shows("OK")));
        // The alarm lamp comes on within three seconds of the coffee machine closing.
        Assert.True(Game.WaitFor(() => alarm.lamp.activeSelf, 3));
        Game.Run("click bigButton", "wait 1");
        Show("Events/Extras/AlarmOff");
        Assert.True(Game.WaitFor(() => Shows("OK")));
        // After the alarm-off event, the display must not switch to the alarm material within
        // three seconds.
        Assert.False(Game.WaitFor(() => alarm.display.material == alarm.material, 3));
        Game.Run("click bigButton", "wait 1");

        var dreamText = MainUIHandler.Instance.dreamText;
        Show("Events/Dream1");
        Assert.True(Game.WaitFor(() => dreamText.gameObject.activeSelf && dreamText.text.StartsWith("You dream")));
        // The dream text stays up without input, and only the Space key dismisses it.
        Game.Run("wait 3");
        Assert.True(dreamText.gameObject.activeSelf);
        Game.Run("key Space", "wait 2");
        Assert.False(dreamText.gameObject.activeSelf);
    }

    [Fact]
    public void AfterARestartAwayFromTheClinicTheTvShowsThatPlaceAndTheAlarmLampStaysDark()
    {
        // Travels to Anna, ends the day and restarts with saves kept, then resumes, so the game
        // loads away from the clinic.
        Game.TravelToAnna();
        Game.Run("call GameDataManager.AdvanceCurrentDay");
        Game.Start(keepSaves: true);
        Game.Click("resumeButton");
        Assert.True(Game.WaitFor(() => Shows("OK")));
        Game.Run("click bigButton", "wait 2");
        Show("Events/Extras/Alarm");
        var background = MainUIHandler.Instance.topRightTV.locationBackground;
        Assert.True(Game.WaitFor(() => Shows("OK") && background.gameObject.activeInHierarchy));
        // The TV shows the lighthouse background for the place the save was left at.
        Assert.Equal("LighthouseBackground", background.sprite.name);
        Assert.False(Game.WaitFor(() => MainUIHandler.Instance.alarmHandler.lamp.activeSelf, 3));
    }

    [Fact]
    public void AnEventsPlaceGetsAnArrowOnTheMapAndItsQuestLocationComesAndGoes()
    {
        ToMapAfterMorningEvent();
        // Day 5 is set before the library call, so the call's event can play on this day.
        Data.state.currentDay = 5;
        Show("Events/LibraryCall");
        Assert.True(Game.WaitFor(() => Shows("OK")));
        Game.Run("click bigButton", "wait 1");
        // The event adds its place to questLocations, and an arrow shows it on the map.
        Assert.Equal(new[] { "loc-library" }, Data.state.questLocations);
        Assert.True(Object.FindObjectOfType<LocationArrow>().gameObject.activeInHierarchy);

        Game.Click("Library");
        Game.Click("costButton");
        // Paying at the library plays the library book event, and after OK the quest location is
        // removed.
        Assert.True(Game.WaitFor(() => Resources.Load<EventData>("Events/LibraryBook").IsSeenByPlayer() && Shows("OK")));
        Game.Run("click bigButton");
        Assert.Empty(Data.state.questLocations);
    }

    [Fact]
    public void TheNewsShowsItsAnchorWithHisLoopThenMonasMaskFollowsHerEvents()
    {
        ToMapAfterMorningEvent();
        var anchor = MainUIHandler.Instance.topRightTV.GetComponentInChildren<RasmussenNewsAnchor>(true);
        var mona = MainUIHandler.Instance.topRightTV.GetComponentInChildren<MonaTheMole>(true);
        // The anchor's loop is not playing before the news starts.
        Assert.NotSame(anchor.audioLoop, MusicHandler.Instance.CurrentTrack);
        Show("Events/Characters/RasmussenNews");
        Assert.True(Game.WaitFor(() => Shows("OK")));
        Assert.True(anchor.isActiveAndEnabled);
        Assert.Same(anchor.audioLoop, MusicHandler.Instance.CurrentTrack);

        // Each click on the big button moves the mask to the next sprite in maskSprites, in list
        // order, ending with the anchor gone.
        foreach (var sprite in mona.maskSprites)
        {
            Game.Run("click bigButton");
            Assert.True(Game.WaitFor(() => mona.mask.sprite == sprite && Shows("OK")), sprite.name);
        }
        Assert.False(anchor.isActiveAndEnabled);
    }

    /// <summary>
    /// Builds one requirement; by default the relation is Exactly 0, the bool is true and the
    /// patient is the first in allPatients, with the event loaded from Resources only when a path
    /// is given.
    /// </summary>
    static Requirement R(Requirement.Type type, IntRelation.Is relation = IntRelation.Is.Exactly, int value = 0, bool boolVal = true, int patient = 0, string eventRef = null)
    {
        return new Requirement
        {
            type = type, intRelation = new IntRelation { type = relation, value = value }, boolVal = boolVal,
            patient = Data.allPatients[patient], eventRef = eventRef == null ? null : Resources.Load<EventData>(eventRef)
        };
    }

    /// <summary>
    /// A new EventData in memory holding only the given requirements.
    /// </summary>
    static EventData Event(params Requirement[] requirements)
    {
        var data = ScriptableObject.CreateInstance<EventData>();
        data.requirements.AddRange(requirements);
        return data;
    }

    [Fact]
    public void EachRequirementTypeChecksTheLiveState()
    {
        ToMapAfterMorningEvent();
        const string morning = "Events/Day1Morning", dream = "Events/Dream1";
        // Each pair is a requirement and the result expected from the state after the morning
        // event: 20 money, so AtLeast 20 holds and AtLeast 21 does not.
        var cases = new (Requirement, bool)[]
        {
            (R(Requirement.Type.Money, IntRelation.Is.AtLeast, 20), true), (R(Requirement.Type.Money, IntRelation.Is.AtLeast, 21), false),
            (R(Requirement.Type.Money, IntRelation.Is.AtMost, 19), false), (R(Requirement.Type.Science, IntRelation.Is.Exactly, 0), true),
            (R(Requirement.Type.Day, IntRelation.Is.DivisibleBy, 1), true), (R(Requirement.Type.Day, IntRelation.Is.NotDivisibleBy, 1), false),
            (R(Requirement.Type.Time, IntRelation.Is.AtLeast, 200), true), (R(Requirement.Type.Goodness, IntRelation.Is.AtLeast, 1), false),
            (R(Requirement.Type.IsExamined), false), (R(Requirement.Type.IsExamined, boolVal: false), true),
            (R(Requirement.Type.IsDeclaredSane, boolVal: false), false), (R(Requirement.Type.IsTreated), false),
            (R(Requirement.Type.IsTreated, boolVal: false), true), (R(Requirement.Type.HasPersonality), true),
            (R(Requirement.Type.IsStressed), false), (R(Requirement.Type.IsStressed, boolVal: false), true),
            (R(Requirement.Type.StressedOrDeclaredSane), false), (R(Requirement.Type.IsDone), false),
            (R(Requirement.Type.IsAvailableForVisit, patient: 2), false), (R(Requirement.Type.IsAvailableForVisit, boolVal: false, patient: 2), true),
            (R(Requirement.Type.PatientsAvailableForVisit, IntRelation.Is.Exactly, 2), true), (R(Requirement.Type.PatientsExamined, IntRelation.Is.Exactly, 0), true),
            (R(Requirement.Type.PersonalitiesRemoved, IntRelation.Is.Exactly, 0), true), (R(Requirement.Type.PatientsStressed, IntRelation.Is.AtLeast, 1), false),
            (R(Requirement.Type.AllPatientsDone), false), (R(Requirement.Type.DevicesDeveloped, IntRelation.Is.Exactly, 1), true),
            (R(Requirement.Type.CanPayMaintenance), true), (R(Requirement.Type.CanPayMaintenance, boolVal: false), false),
            (R(Requirement.Type.HasTag, value: 2), false), (R(Requirement.Type.HasTag, value: 2, boolVal: false), true),
            (R(Requirement.Type.IsOnStoryPath, value: 0), true), (R(Requirement.Type.ActIs, value: -1), true),
            (R(Requirement.Type.Act, IntRelation.Is.AtLeast, 0), false), (R(Requirement.Type.MostlyGood), false),
            (R(Requirement.Type.IsDemo, boolVal: false), true), (R(Requirement.Type.LastPatientWasTreatedWell), true),
            (R(Requirement.Type.Chance, value: 100), true), (R(Requirement.Type.Chance, value: -1), false),
            (R(Requirement.Type.IsEventSeen, eventRef: morning), true), (R(Requirement.Type.IsEventSeen, eventRef: dream), false),
            (R(Requirement.Type.DaysSinceEvent, IntRelation.Is.Exactly, 0, eventRef: morning), true), (R(Requirement.Type.DaysSinceEvent, IntRelation.Is.AtLeast, 0, eventRef: dream), false),
            (R(Requirement.Type.DaysSinceEventOrNotSeen, IntRelation.Is.AtLeast, 3, eventRef: dream), true), (R(Requirement.Type.DaysSinceEventOrNotSeen, IntRelation.Is.AtLeast, 3, eventRef: morning), false),
            (R(Requirement.Type.IsRequirementsFilled, eventRef: morning), true), (R(Requirement.Type.DaysSinceLastEncounter_NOT_IMPLEMENTED), false),
        };
        // All mismatched cases are gathered as text first, so one failure names every case that is
        // wrong at once.
        var wrong = cases.Where(c => Event(c.Item1).AreRequirementsMet() != c.Item2).Select(c => c.Item1.type + " " + c.Item1.intRelation.type + " " + c.Item1.intRelation.value + " " + c.Item1.boolVal);
        Assert.Empty(wrong);

        // Either requirement alone blocks the event; Content.NoRequirements then makes it pass
        // regardless.
        var blocked = Event(R(Requirement.Type.Money, IntRelation.Is.AtLeast, 21), R(Requirement.Type.Day, IntRelation.Is.Exactly, 1));
        Assert.False(blocked.AreRequirementsMet());
        blocked.content = EventData.Content.NoRequirements;
        Assert.True(blocked.AreRequirementsMet());
        // The morning event that was already shown no longer meets its requirements.
        Assert.False(Resources.Load<EventData>(morning).AreRequirementsMet());
    }

    /// <summary>
    /// Applies one consequence at once through a new EventData; the target patient is picked by
    /// index in allPatients.
    /// </summary>
    static void Apply(Consequence.Type type, int value = 0, Consequence.ChangeType change = Consequence.ChangeType.Add, int patient = 0)
    {
        var data = ScriptableObject.CreateInstance<EventData>();
        data.consequences.Add(new Consequence { type = type, intValue = value, changeType = change, patient = Data.allPatients[patient] });
        data.ApplyConsequence();
    }

    [Fact]
    public void EachConsequenceTypeChangesTheStateItNames()
    {
        ToMapAfterMorningEvent();
        var state = Data.state;
        Apply(Consequence.Type.Money, 30, Consequence.ChangeType.SetAbsolute);
        Assert.Equal(30, state.money);
        // SetPercent keeps that share of the value, so 50 percent of 30 is 15.
        Apply(Consequence.Type.Money, 50, Consequence.ChangeType.SetPercent);
        Assert.Equal(15, state.money);
        Apply(Consequence.Type.PayMaintenance);
        // Paying maintenance takes 5 from 15, leaving 10.
        Assert.Equal(10, state.money);
        Apply(Consequence.Type.Money, -100);
        // Taking 100 from 10 is expected to leave −1, not −90.
        Assert.Equal(-1, state.money);
        Apply(Consequence.Type.Science, 8);
        Apply(Consequence.Type.Science, 3, Consequence.ChangeType.SetAbsolute);
        Assert.Equal(3, state.researchPoints);
        Apply(Consequence.Type.Goodness, 10);
        // SetPercent 150 of 10 goodness gives 15.
        Apply(Consequence.Type.Goodness, 150, Consequence.ChangeType.SetPercent);
        Assert.Equal(15, state.goodness);
        Data.currentTime = 100.5f;
        Apply(Consequence.Type.Time, 50, Consequence.ChangeType.SetAbsolute);
        Assert.Equal(49.5f, Data.currentTime, 3);

        Apply(Consequence.Type.SetCurrentPatient);
        var anna = Data.currentPatient;
        Assert.Equal(Data.allPatients[0], anna.data);
        Apply(Consequence.Type.Stress, 2);
        // Each stress point costs a health point; 2 stress leaves 4, stress set to 5 leaves 1, and
        // removing 9 stops at 6.
        Assert.Equal(4, anna.healthPoints);
        Apply(Consequence.Type.Stress, 5, Consequence.ChangeType.SetAbsolute);
        Assert.Equal(1, anna.healthPoints);
        Apply(Consequence.Type.Stress, -9);
        Assert.Equal(6, anna.healthPoints);
        // Changing stress through an event marks the stress as revealed.
        Assert.True(anna.stressRevealedInEvent);
        Apply(Consequence.Type.Personality, 9);
        // Personality points also stop at 6 when 9 are added.
        Assert.Equal(6, anna.personalityPoints);

        Apply(Consequence.Type.AddTag, 3);
        Apply(Consequence.Type.AddTag, 3);
        // A tag added twice is stored once.
        Assert.Equal(new[] { 3 }, state.tags);
        Apply(Consequence.Type.RemoveTag, 3);
        Assert.Empty(state.tags);
        Apply(Consequence.Type.SetAct, 2);
        Apply(Consequence.Type.SetStoryPath, 1);
        Assert.Equal((2, 1), (state.currentAct, state.storyPath));

        var bruno = Data.GetPatient(Data.allPatients[1]);
        Apply(Consequence.Type.DeclareInsane, patient: 1);
        Assert.True(bruno.declaredInsane && !bruno.declaredSane);
        Apply(Consequence.Type.DeclareSane, patient: 1);
        Assert.True(bruno.declaredSane && !bruno.declaredInsane);
        Apply(Consequence.Type.RemoveDeclaredStatus, patient: 1);
        Assert.False(bruno.DeclaredSaneOrInsane);
        Apply(Consequence.Type.PatientMustRestForDays, 2, patient: 1);
        // Two days of rest give a mustRestUntil of 3.
        Assert.Equal(3, bruno.mustRestUntil);
        Apply(Consequence.Type.LockPatient, patient: 1);
        Assert.False(bruno.unlocked);
        var clara = Data.GetPatient(Data.allPatients[2]);
        Apply(Consequence.Type.UnlockPatient, patient: 2);
        Assert.True(clara.unlocked);
        // Unlocking a patient also gives her a current location.
        Assert.NotNull(clara.currentLocation);
    }

    static EventData Timed(EventTiming.Timing timing, Priority priority)
    {
        // A timed event with no requirements, so only timing and priority decide.
        var data = Event();
        data.timing = new EventTiming(timing);
        data.priority = priority;
        return data;
    }

    [Fact]
    public void EventHandlerPicksTheHighestPriorityForTheTimingAndDay()
    {
        ToMapAfterMorningEvent();
        var handler = MainUIHandler.Instance.eventHandler;
        var any = Timed(EventTiming.Timing.Any, Priority.Low);
        var evening = Timed(EventTiming.Timing.Evening, Priority.Low);
        var urgent = Timed(EventTiming.Timing.Evening, Priority.High);
        var dream = Timed(EventTiming.Timing.Dream, Priority.UltraHigh);
        Assert.Same(any, handler.FindBestEvent(new[] { any, evening }, EventTiming.Timing.Evening));
        Assert.Same(urgent, handler.FindBestEvent(new[] { any, evening, urgent, dream }, EventTiming.Timing.Evening));
        // With High as the lowest priority allowed, neither Low event qualifies.
        Assert.Null(handler.FindBestEvent(new[] { any, evening }, EventTiming.Timing.Evening, Priority.High));
        Assert.Same(dream, handler.FindBestEvent(new[] { any, dream }, EventTiming.Timing.Dream));
        // With no timing given, the Dream event is not picked, even at UltraHigh priority.
        Assert.Same(any, handler.FindBestEvent(new[] { any, dream }));
        var laterDream = Timed(EventTiming.Timing.Dream, Priority.High);
        laterDream.requirements.Add(R(Requirement.Type.Day, IntRelation.Is.AtLeast, 2));
        // The day requirement blocks the only Dream event, and the Any event is not picked for
        // Dream.
        Assert.Null(handler.FindBestEvent(new[] { any, laterDream }, EventTiming.Timing.Dream));

        Assert.Same(Resources.Load<EventData>("Events/Dream1"), handler.FindBestEvent(EventTiming.Timing.Dream));
        Assert.Null(handler.FindBestEvent(EventTiming.Timing.Evening));
        Data.state.currentDay = 3;
        // On day 3 the fax is the best evening event in the real packs.
        Assert.Same(Resources.Load<EventData>("Events/Extras/Fax"), handler.FindBestEvent(EventTiming.Timing.Evening));
        handler.eventPacks[1].requirements.Add(R(Requirement.Type.Money, IntRelation.Is.AtLeast, 100));
        // Blocking pack 1 with a money requirement leaves the news as the evening pick.
        Assert.Same(Resources.Load<EventData>("Events/Characters/RasmussenNews"), handler.FindBestEvent(EventTiming.Timing.Evening));
        // Clearing the requirements undoes the change to the pack.
        handler.eventPacks[1].requirements.Clear();
    }
}
