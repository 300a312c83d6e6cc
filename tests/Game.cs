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

    public static bool WaitFor(Func<bool> condition, float seconds = 120f)
    {
        for (float t = 0; t < seconds && !condition(); t += PlayerLoop.frameTime)
            PlayerLoop.Frame();
        return condition();
    }
}
