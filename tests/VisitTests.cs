/*
 * Tests follow a patient's first day: picking her on the map, travelling there, the first visit's
 * single mind-scan choice, the scan, and declaring her insane. Travel reads the cost shown on the
 * travel button. The time check relies on that figure being exactly what the trip takes off the
 * clock.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class VisitTests
{
    static GameDataManager Data => GameDataManager.Instance;

    static int Travel()
    {
        // The cost button is polled first, then its amountField text is parsed; text that is not a
        // whole number throws and fails the test.
        Assert.True(Game.WaitFor(() => Shown("costButton") != null));
        return int.Parse(Shown("costButton").GetComponentsInChildren<Text>().First(t => t.name == "amountField").text);
    }

    [Fact]
    public void PickingAnnaOnTheMapAndTravellingTakesTheTimeAndGoesToHer()
    {
        var map = Game.ToMapOfDayOne();
        Click("bigButton");
        Game.Run("press map", "move 60 40", "release");
        // Dragging the map by 60, 40 moves the Bakery marker from 120, 80 to 180, 120.
        Assert.Equal(new Vector3(120 + 60, 80 + 40), map.markers.Find(m => m.name == "Bakery").transform.position);
        Click("Bakery");
        Assert.Equal(new Vector3(-120 - 40, -80 + 40), map.map.transform.position);
        Assert.Equal("Bruno", Data.currentPatient.data.name);
        int toBruno = Travel();
        Assert.Equal("AnnaPhoto", map.GetComponentInChildren<PatientCard>().portraitDisplay.sprite.name);
        // The one patient card still shows Anna while Bruno is selected, and clicking it switches
        // the current patient.
        Game.Run("click PatientCard(Clone)", "wait 1");
        Assert.Equal("Anna", Data.currentPatient.data.name);
        Assert.Equal("anna lind", MainUIHandler.Instance.topRightLabel.text);
        float time = Data.currentTime;
        int travel = Travel();
        // Anna's trip must cost something and differ from Bruno's, so the cost follows the chosen
        // patient.
        Assert.True(travel > 0 && travel != toBruno);

        Click("costButton");
        Assert.True(Game.WaitFor(() => MainUIHandler.isOnLocation));
        Assert.Equal("loc-lighthouse", Data.state.currentLocationID);
        // Time falls by exactly the travel cost, e.g. 100 with a cost of 30 leaves 70.
        Assert.Equal(time - travel, Data.currentTime);
        Assert.False(map.gameObject.activeSelf);
        Assert.Equal("Lighthouse", map.currentLocation.name);
    }

    [Fact]
    public void FirstVisitPlaysTheIntroThenOffersOnlyTheMindScan()
    {
        TravelToAnna();
        Assert.True(Game.WaitFor(() => Patient.Get() != null && Patient.Get().data.name == "Anna"));
        Assert.True(Patient.Get().gameObject.activeInHierarchy);

        Click("bigButton");
        Assert.False(Data.currentPatient.HasNeverSeenPlayer());
        Assert.True(Game.WaitFor(() => Shown("trippleButton1") != null));
        Assert.Equal("MIND SCAN", Shown("trippleButton1").GetComponentInChildren<Text>().text);
        // Only the first of the three choice buttons is shown on a first visit.
        Assert.Null(Shown("trippleButton2"));
        Assert.Null(Shown("trippleButton3"));
    }

    [Fact]
    public void MindScanWithThreeRightWordsExaminesThePatient()
    {
        var scan = ScanAnna();
        Assert.True(MainUIHandler.isInExamination);
        Assert.True(Game.WaitFor(() => InkTestScoreModule.Get().HasEnoughPointsToWin() && Shown("smallButton1") != null));
        // Even with enough points, the examination panel is closed and the patient is not yet
        // marked examined.
        Assert.False(MainUIHandler.Instance.examinationPanel.activeSelf);
        Assert.False(Data.currentPatient.SuccessfullyExamined);
    }

    [Fact]
    public void DeclaringInsaneSetsTheSymptomPointsAndStampsTheBookPage()
    {
        ScanAnna();
        Click("smallButton1");
        var patient = Data.currentPatient;
        Assert.True(patient.declaredInsane);
        Assert.False(patient.declaredSane);
        Assert.Equal(Data.symptomPointsGrowth[0], patient.symptomPoints);
        Assert.Equal(1, patient.dayOfCompletedMindScan);

        var page = MainUIHandler.Instance.bookOfLunacy.FindPage<PatientPage>(p => p.data == patient.data);
        Assert.True(Game.WaitFor(() => page.insane.activeSelf && page.currentStatus.text != ""));
        Assert.False(page.sane.activeSelf);
        // The page's enabled symptom icons must match the patient's possible symptom parts in the
        // same order.
        Assert.Equal(patient.PossibleSymptomParts.Select(p => p.icon36x36), page.symptomPointTypes.Where(i => i.enabled).Select(i => i.sprite));
        Game.Run("click bookButton");
        Assert.True(Game.WaitFor(() => Shown("bigButton") != null));
        Assert.False(MainUIHandler.Instance.bookOfLunacy.gameObject.activeSelf);
    }
}
