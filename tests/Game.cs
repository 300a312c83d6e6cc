using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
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
        Run("call PreGameLanguageSelection.SelectLanguage en");
        WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Treatment");
        var intro = UnityEngine.Object.FindObjectOfType<IntroHandler>();
        Run("wait 1", "key Escape", "wait 1", "key Escape");
        WaitFor(() => intro.difficulties.interactable);
        Run("call IntroHandler.ChooseDifficulty " + difficulty);
        WaitFor(() => intro.currentSkipType == IntroHandler.SkipType.Cut);
        Run("key Escape", "wait 1", "key Escape");
        var map = MainUIHandler.Instance.mapScreen;
        WaitFor(() => intro == null && map.patientCards.Count == 2);
        return map;
    }

    public static bool WaitFor(Func<bool> condition, float seconds = 120f)
    {
        for (float t = 0; t < seconds && !condition(); t += PlayerLoop.frameTime)
            PlayerLoop.Frame();
        return condition();
    }
}
