/*
 * Tests the heart, pendulum, symbol-search and harvester devices, each reached with
 * Game.ToTreatment and driven through its controls with scripted commands, with their effects read
 * from GameDataManager: stress lowered, the game clock stopped, personality points taken and
 * research points gained. Each test makes one mistake and one correct move and checks the device's
 * fail and success counts or the state it changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DevicesCTests
{
    static GameDataManager Data => GameDataManager.Instance;

    [Fact]
    public void HeartStoppedOnTheMarkedLampLowersStress()
    {
        var anna = Game.ToTreatment(typeof(StressDeviceA_Heart));
        var heart = Game.Choose<StressDeviceA_Heart>();
        var info = Data.GetDevice(heart.data);

        // Clicking while the first lamp is lit is expected to fail, so this test relies on
        // correctIndex not being 0.
        Game.WaitFor(() => heart.lamps[0].enabled);
        Game.Run("click heartButton");
        Assert.True(Game.WaitFor(() => info.numberOfFails == 1));
        Assert.Equal(5, anna.healthPoints);

        // The pause lets the device run again after the fail before waiting for the marked lamp.
        Game.Run("wait 1.2");
        Game.WaitFor(() => heart.lamps[heart.correctIndex].enabled);
        Game.Run("click heartButton");
        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        Game.Run("wait 0.1");
        Assert.Equal(1, info.numberOfFails);
        // Success raises health points from 5 to 6.
        Assert.Equal(6, anna.healthPoints);
    }

    // Holds the pendulum and swings it along the lower half-circle: in time, each swing follows
    // the crystal's pulse from one dim point to the next; else a steady, hurried swing.
    static void Swing(DeviceT_Pendulum pendulum, float seconds, bool inTime)
    {
        Game.Run("press pendulumButton");
        // w is the angular frequency for a 0.6 s period; each move covers ten frames of time.
        float w = 2 * Mathf.PI / 0.6f, step = 10 * PlayerLoop.frameTime;
        for (float t = 0; t < seconds; t += step)
        {
            float now = Time.time + step;
            // In time, the angle is (w·t + sin(w·t)) / 2 − π/2, which gains π every 0.6 s and
            // stands still once per period when cos(w·t) is −1; out of time it turns a steady 20
            // radians per second.
            float swing = inTime ? (now + Mathf.Sin(w * now) / w) * w / 2 - Mathf.PI / 2 : now * 20;
            // Minus the distance of the angle from π keeps the point between −π and 0, so the
            // cursor sweeps back and forth at radius 45.
            Game.Run(Game.MoveAround(pendulum.circleCenter, -Mathf.Abs(swing % (2 * Mathf.PI) - Mathf.PI), 45));
        }
        Game.Run("release");
    }

    [Fact]
    public void PendulumSwungInTimeStopsTheClock()
    {
        Game.ToTreatment(typeof(DeviceT_Pendulum));
        var pendulum = Game.Choose<DeviceT_Pendulum>();
        float start = Data.currentTime;

        Swing(pendulum, 3, inTime: false);
        Game.Run("wait 3");
        Assert.False(DeviceT_Pendulum.timeStoppedInfo.isOnCooldown);
        // The game clock counts down, so after the off-beat swing and the wait it must be more
        // than 3 below the start.
        Assert.True(Data.currentTime < start - 3);

        Swing(pendulum, 4, inTime: true);
        Game.Run("wait 3");
        float stopped = Data.currentTime;
        Game.Run("wait 5");
        Assert.True(DeviceT_Pendulum.timeStoppedInfo.isOnCooldown);
        // While time is stopped, five seconds pass without changing currentTime.
        Assert.Equal(stopped, Data.currentTime);
        // Stopping time also clears the current device and puts the pendulum on cooldown.
        Assert.Null(MainUIHandler.Instance.deviceSelector.currentDevice);
        Assert.True(pendulum.coolDownInfo.isOnCooldown);
    }

    [Fact]
    public void SymbolSearchButtonMatchingTheHiddenSymbolTakesAPersonalityPoint()
    {
        var anna = Game.ToTreatment(typeof(PersonalityA_SymbolSearch));
        var search = Game.Choose<PersonalityA_SymbolSearch>();
        var info = Data.GetDevice(search.data);
        // The button that shows the symbol found on the screen.
        int Match()
        {
            Game.WaitFor(() => search.symbolPoints.Any(p => p.image.enabled));
            // The correct symbol point's big sprite is mapped to its small sprite through
            // symbolSprites, and the button showing that sprite is the match.
            var shown = search.symbolPoints.First(p => p.correct).image.sprite;
            var small = search.symbolSprites.First(s => s.big == shown).small;
            return search.buttonSymbolDisplays.FindIndex(d => d.sprite == small);
        }

        // Button names count from 0, so (match + 1) % 3 picks another button; match 2 gives
        // symbolButton0.
        Game.Run("click symbolButton" + (Match() + 1) % 3);
        Assert.True(Game.WaitFor(() => info.numberOfFails == 1));
        // A wrong button leaves one personality point, while the right one takes it.
        Assert.Equal(1, anna.personalityPoints);

        Game.Run("click symbolButton" + Match());
        Assert.True(Game.WaitFor(() => anna.personalityPoints == 0));
        Assert.Equal(1, info.numberOfSuccesses);
        Assert.True(Game.WaitFor(() => MainUIHandler.Instance.screenShutter.isClosed));
    }

    [Fact]
    public void HarvesterFiredAtTheCentredNeckHarvestsSixNotesForResearch()
    {
        Game.ToTreatment(typeof(KnowledgeHarvesterDevice));
        var harvester = Game.Choose<KnowledgeHarvesterDevice>();
        var info = Data.GetDevice(harvester.data);
        int points = Data.GetCurrentResearchPoints();

        // Firing while the neck is more than 20 units off centre is expected to fail.
        Game.WaitFor(() => Mathf.Abs(harvester.neck.localPosition.x) > 20);
        Game.Run("click rodButton");
        Assert.Equal(1, info.numberOfFails);

        // The rod is fired again only with the neck within 6 units of centre.
        Game.WaitFor(() => harvester.rodButton.interactable && Mathf.Abs(harvester.neck.localPosition.x) < 6);
        Game.Run("click rodButton");
        // Plucks the string under each note as it passes the strings.
        float strings = harvester.noteButtons[0].transform.position.y;
        // A passing note is one whose Bool is false and whose height is within 10 units of the
        // strings.
        Image Passing() => harvester.personalityNotesHolder.GetComponentsInChildren<Image>()
            .FirstOrDefault(n => !n.GetComponent<Bool>().value && Mathf.Abs(n.transform.position.y - strings) < 10);
        // At most 20 notes are tried, and trying stops once a success is counted.
        for (int i = 0; i < 20 && info.numberOfSuccesses == 0; i++)
        {
            if (Game.WaitFor(() => Passing() != null, 5))
                Game.Run("click string" + harvester.noteButtons.FindIndex(b => Mathf.Abs(b.transform.position.x - Passing().transform.position.x) < 5));
        }

        Assert.True(Game.WaitFor(() => info.numberOfSuccesses == 1));
        Assert.Equal(1, info.numberOfFails);
        // A harvest adds six research points to the count read before the test.
        Assert.Equal(points + 6, Data.GetCurrentResearchPoints());
    }
}
