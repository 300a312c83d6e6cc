using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the host's own scenes, with a save folder of the tests' own.
static class Game
{
    [ModuleInitializer]
    internal static void Setup()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
        Scenes.Register();
    }

    public static void Start(bool keepSaves = false)
    {
        PlayerLoop.Reset();
        if (!keepSaves && Directory.Exists(PersistentDataManager.baseSavePath))
            Directory.Delete(PersistentDataManager.baseSavePath, true);
        typeof(PersistentDataManager).GetField("masterSave", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        GameDataManager.numberOfSceneLoads = 0;
        DeviceT_Pendulum.timeStoppedInfo.RemoveCoolDown();
        Scenes.Start();
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Program.Run(command);
    }

    // A first launch in English, through the intro, to the map of day 1.
    public static MapScreenNew ToMapOfDayOne(int difficulty = 0)
    {
        Start();
        Click("English");
        WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Treatment");
        var intro = UnityEngine.Object.FindObjectOfType<IntroHandler>();
        Run("wait 1", "key Escape", "wait 1", "key Escape");
        Click(new[] { "easyButton", "normalButton", "hardButton" }[difficulty + 1]);
        WaitFor(() => intro.currentSkipType == IntroHandler.SkipType.Cut);
        Run("key Escape", "wait 1", "key Escape");
        var map = MainUIHandler.Instance.mapScreen;
        WaitFor(() => intro == null && map.patientCards.Count == 2);
        return map;
    }

    // The visit's way in: Anna chosen on the map, declared insane, then "treatment" chosen.
    public static PatientStats ToTreatment(params Type[] equip)
    {
        var anna = ToVisit(equip);
        Run("call MainUIHandler.StartTreatment", "wait 3");
        return anna;
    }

    public static PatientStats ToVisit(params Type[] equip)
    {
        ToMapOfDayOne();
        Run("wait 3");
        var data = GameDataManager.Instance;
        var anna = data.PatientStats[0];
        data.SetCurrentPatient(anna.data);
        MainUIHandler.isOnLocation = true;
        anna.declaredInsane = true;
        data.SetSymptomPointsAmountForCurrentlyScannedPatient();
        anna.RerollSymptomDistribution();
        foreach (var info in data.DeviceInfo.Where(d => equip.Any(t => t.Name == d.data.name)))
        {
            info.unlocked = info.equipped = true;
            info.slot = data.DeviceInfo.Count(d => d.equipped) - 1;
        }
        MainUIHandler.Instance.deviceSelector.SetUpCards();
        MainUIHandler.Instance.topRightTV.ShowCurrentPatient();
        return anna;
    }

    // Drags the device's card onto the board and waits until the device is ready.
    public static T Choose<T>() where T : Device
    {
        var selector = MainUIHandler.Instance.deviceSelector;
        Run("press " + NameOf(selector.GetComponentsInChildren<DeviceCard>().First(c => c.device is T)), "move 0 0", "release");
        WaitFor(() => selector.currentDevice is T && selector.currentDevice.controls.interactable);
        return (T)selector.currentDevice;
    }

    // The name the host finds the object by among the active ones of its name: NAME#N.
    public static string NameOf(Component c) =>
        c.name + "#" + (GameObject.AllLive().Where(g => g.activeInHierarchy && g.name == c.name).ToList().IndexOf(c.gameObject) + 1);

    // The command that moves the mouse to the point at the angle (radians) and distance from the object.
    public static string MoveAround(Component target, float angle, float distance = 50)
    {
        Vector3 at = target.transform.position + distance * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
        return FormattableString.Invariant($"move {at.x} {at.y}");
    }

    public static bool WaitFor(Func<bool> condition, float seconds = 120f)
    {
        for (float t = 0; t < seconds && !condition(); t += PlayerLoop.frameTime)
            PlayerLoop.Frame();
        return condition();
    }

    public static GameObject Shown(string name) =>
        GameObject.AllLive().FirstOrDefault(g => g.name == name && g.activeInHierarchy && g.GetComponent<UIButton>().interactable
            && (g.GetComponentInChildren<Text>() == null || g.GetComponentInChildren<Text>().text != ""));

    public static void Click(string name)
    {
        Assert.True(WaitFor(() => Shown(name) != null), name + " never shown");
        Run("click " + name, "wait 0.5");
    }

    public static void TravelToAnna()
    {
        ToMapOfDayOne();
        Click("bigButton");
        Click("Lighthouse");
        Click("costButton");
        Assert.True(WaitFor(() => MainUIHandler.isOnLocation));
    }

    public static MindScanA_Ink_Controller ScanAnna()
    {
        TravelToAnna();
        Click("bigButton");
        Click("trippleButton1");
        Click("bigButton");
        return Scan();
    }

    // Clicks the right word three times, each twice: a word counts once.
    public static MindScanA_Ink_Controller Scan()
    {
        var scan = UnityEngine.Object.FindObjectOfType<MindScanA_Ink_Controller>();
        var right = Patient.Get().data.associations.Select(a => a.rightChoice.Translation()).ToList();
        for (int i = 0; i < 3; i++)
        {
            Assert.True(WaitFor(() => scan.controls.interactable));
            string choice = "click choice" + (Array.FindIndex(scan.choices, c => right.Contains(c.value)) + 1);
            Run(choice, choice);
            Assert.Equal(i + 1, InkTestScoreModule.Get().currentPoints);
        }
        return scan;
    }

    // Counts the symbols that match the indicator, as the player does, and answers (or answers wrong), clicking as often as asked.
    public static void Count(TreatmentD_CountingDevice counting, bool right = true, int clicks = 1)
    {
        WaitFor(() => counting.controls.interactable);
        int n = counting.symbolContainers.Count(s => s.gameObject.activeSelf && s.symbolDisplay.sprite == counting.correctSpriteIndicator.sprite);
        Run(Enumerable.Repeat("click choice" + (right ? n : n % 9 + 1), clicks).ToArray());
        WaitFor(() => !counting.isDoingExecutionFlow);
    }
}
